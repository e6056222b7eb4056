/*
 * Orders organisation unit positions by rank, with Employee lowest and Manager highest, by mapping
 * each position to 0, 1 or 2 and comparing those numbers.
 */
using System.Collections.Generic;

namespace Veldabex.Core.Enums
{
    public class OrganisationUnitPositionComparer : IComparer<OrganisationUnitPosition>
    {
        public int Compare(OrganisationUnitPosition x, OrganisationUnitPosition y)
        {
            return Comparer<int>.Default.Compare(RecalculatePositionValueForComparing(x), RecalculatePositionValueForComparing(y));
        }

        private int RecalculatePositionValueForComparing(OrganisationUnitPosition positionValue)
        {
            switch (positionValue)
            {
                case OrganisationUnitPosition.Employee:
                    return 0;
                case OrganisationUnitPosition.Delegate:
                    return 1;
                case OrganisationUnitPosition.Manager:
                    return 2;
                // Any other position ranks as 0 and so compares equal to Employee; for example,
                // Compare(other, Employee) returns 0.
                default:
                    return 0;
            }
        }
    }
}

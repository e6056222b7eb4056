/*
 * Merges an optional module date and an optional item date into one availability bound.
 * AvailableFrom keeps the later of the two through Max over ticks, and AvailableTo keeps the
 * earlier through Min.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Veldabex.Web.UI.ViewModel.DTO
{
    public abstract class AvailableDate
    {
        private Func<IEnumerable<Int64>, Int64> _function;

        public DateTime? Module { get; set; }
        public DateTime? Item { get; set; }

        protected AvailableDate(Func<IEnumerable<Int64>, Int64> function)
        {
            _function = function;
        }

        /// <summary>
        /// Null when both dates are null. When only one is set, both subclasses return that one.
        /// The result is rebuilt from ticks, so its Kind is Unspecified.
        /// </summary>
        public DateTime? Value
        {
            get
            {
                var toCompare = new List<Int64>();
                if (Module != null)
                {
                    toCompare.Add(Module.Value.Ticks);
                }

                if (Item != null)
                {
                    toCompare.Add(Item.Value.Ticks);
                }

                // This guard keeps Max and Min from running on an empty sequence, where they would
                // throw.
                if (toCompare.Count> 0)
                {
                    return new DateTime(_function(toCompare));
                }

                return null;
            }

        }

        public class AvailableFrom : AvailableDate 
        {
            public AvailableFrom() : base(f => f.Max()) { }

        }
        public class AvailableTo : AvailableDate 
        {
            public AvailableTo() : base(f => f.Min()) { }
        }
    }
}

/*
 * Checks the three equality comparers of ItemComparer by which fields each one counts.
 * DataComparer, on Item DTOs, ignores Id but tells titles apart. ViewComparer, on ItemModel, tells
 * titles apart but ignores LanguageId. ModelCopyComparer ignores the title but tells descriptions
 * apart.
 */
using Veldabex.BizObjects.Comparers;
using Veldabex.Core.DTO;
using Veldabex.Web.Model.AdminTool.ContentManagement;
using Xunit;

namespace Veldabex.Tests
{
    public class ItemComparerTests
    {
        [Fact]
        public void DataComparerTellsItemsApartByTheFieldsThatCount()
        {
            // The two items compared with this one differ from it in exactly one field, so each
            // assertion isolates that field.
            var first = new Item { Id = System.Guid.Empty, Title = "Erste Hilfe", Description = "Kurs" };

            // Only the Id differs here, and the comparer still reports the items as equal.
            Assert.True(ItemComparer.DataComparer.Equals(first, new Item { Id = System.Guid.NewGuid(), Title = "Erste Hilfe", Description = "Kurs" }));
            Assert.False(ItemComparer.DataComparer.Equals(first, new Item { Id = System.Guid.Empty, Title = "Brandschutz", Description = "Kurs" }));
        }

        [Fact]
        public void ViewComparerCountsTheTitleAndModelCopyComparerDoesNot()
        {
            var first = new ItemModel { Title = "Erste Hilfe", Description = "Kurs" };
            var renamed = new ItemModel { Title = "Brandschutz", Description = "Kurs" };
            // LanguageId 1033 is the only field that differs from the first model.
            var otherLanguage = new ItemModel { Title = "Erste Hilfe", Description = "Kurs", LanguageId = 1033 };
            var redescribed = new ItemModel { Title = "Erste Hilfe", Description = "Seminar" };

            Assert.False(ItemComparer.ViewComparer.Equals(first, renamed));
            Assert.True(ItemComparer.ViewComparer.Equals(first, otherLanguage));
            // The title differs and ModelCopyComparer still reports the models as equal.
            Assert.True(ItemComparer.ModelCopyComparer.Equals(first, renamed));
            Assert.False(ItemComparer.ModelCopyComparer.Equals(first, redescribed));
        }
    }
}

/*
 * Holds one item as shown to a learner in a rating list: title, description, type, the learner's
 * own rating, whether the item has categories, a rateability value and an image id. Instances are
 * filled from a data row through MapRowToObject, using the column names kept in the nested Columns
 * class. The item id is fixed at construction and cannot change afterwards.
 */
using Veldabex.Core.Enums;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects.Ratings.UserItemRating {
    public class ItemRateEntry {
        /// <summary>
        /// These names must match the result-set columns exactly; renaming one here without
        /// changing the query leaves MapRowToObject looking up a column that does not exist.
        /// </summary>
        public class Columns {
            public static readonly string ItemTitleForLearners = "itemTitleForLearners";
            public static readonly string ItemDescription = "itemDescription";
            public static readonly string ItemType = "itemType_id";
            public static readonly string HasCategories = "hasCategories";
            public static readonly string UserRating = "userRating";
            public static readonly string IsRateable = "isRateable";
            public static readonly string Image = "image";
        }
        /// <summary>
        /// Set only by the constructor, so an entry always keeps the id it was created with.
        /// </summary>
        private System.Guid _itemId;
        public ItemRateEntry(System.Guid itemId) {
            _itemId = itemId;
        }
        public System.Guid ItemId {
            get {
                return _itemId;
            }
        }
        public string ItemTitle {
            get;
            set;
        }
        public string ItemDescription {
            get;
            set;
        }
        public ItemType ItemType {
            get;
            set;
        }
        public int? UserRating {
            get;
            set;
        }
        public bool HasCategories {
            get;
            set;
        }
        /// <summary>
        /// Typed as int rather than bool because it is copied straight from an integer column.
        /// </summary>
        public int IsRateable {
            get;
            set;
        }
        public System.Guid? Image {
            get;
            set;
        }
        /// <summary>
        /// Fills a new entry or updates existingModel in place. When existingModel is given, itemId
        /// is not used and the entry keeps its own ItemId; for example, passing an entry built for
        /// id A together with id B still returns an entry with ItemId A.
        /// </summary>
        internal static ItemRateEntry MapRowToObject(System.Data.DataRow row, System.Guid itemId, ItemRateEntry existingModel = null) {
            var resModel = existingModel ?? new ItemRateEntry(itemId);

            // The title comes from the learner-facing title column, not from a general title
            // column.
            resModel.ItemTitle = DbUtil.GetColumnValue(row, Columns.ItemTitleForLearners, string.Empty);
            resModel.ItemDescription = DbUtil.GetColumnValue(row, Columns.ItemDescription, string.Empty);
            resModel.ItemType = DbUtil.GetColumnValue(row, Columns.ItemType, ItemType.Unknown);
            // The fallback is 0 rather than null, so this call is not set up to leave UserRating
            // null.
            resModel.UserRating = DbUtil.GetColumnValue(row, Columns.UserRating, 0);
            resModel.HasCategories = DbUtil.GetColumnValue(row, Columns.HasCategories, false);
            // IsRateable is only overwritten when the column yields an int. Otherwise a new entry
            // stays at 0, and a reused existingModel keeps its earlier value.
            if (WELRODOR.Utils.CommonHelper.GetInt(row[Columns.IsRateable]).HasValue) {
                resModel.IsRateable = WELRODOR.Utils.CommonHelper.GetInt(row[Columns.IsRateable]).Value;
            }
            // Unlike the fields above, which go through DbUtil with a fallback, the image is read
            // directly, so a missing column throws instead of falling back; a value that yields no
            // Guid leaves Image null.
            resModel.Image = WELRODOR.Utils.CommonHelper.GetGuidNullable(row[Columns.Image]);

            return resModel;
        }
    }
}

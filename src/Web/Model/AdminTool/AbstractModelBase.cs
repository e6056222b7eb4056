using log4net;
using System;
using System.Web;
using Veldabex.BizObjects;
using Veldabex.Web.Model;

namespace Veldabex.Web.Model.AdminTool
{
    /// <summary>
    /// Core interface for all classes that are CRUD-Objects.
    /// 
    /// </summary>
    /// <typeparam name="TIdentifier">Primary key column type, normaly int or guid</typeparam>
    [Serializable]
    public abstract class AbstractModelBase<TIdentifier> where TIdentifier : struct
	{
        protected bool _isInitialized;

        private bool _hasChanged;        
        /// <summary>
        /// A null Id marks a model that has no stored record yet. Subclasses treat it as "create"
        /// when saving.
        /// </summary>
        private TIdentifier? _id;

        protected AbstractModelBase<TIdentifier> _originalModel;


        protected abstract void LoadDataFromDatabase(AppUser currentUser);

        protected abstract void SaveDataToDatabase(AppUser currentUser);

        protected void ChangeDetected()
        {
            _hasChanged = true;
        }

        /// <summary>
        /// Actually this state persists only for the life time of this object (till server or application is shut down, which migth never happen)
        /// </summary>
        public virtual void ResetChanges()
        {
            _hasChanged = false;
        }

    

        [Veldabex.BizObjects.NotViewEquatableAttribute]
        public virtual bool HasChanged
        {
            get{ return _hasChanged; }
        }

        [BizObjects.NotViewEquatable]
        public virtual TIdentifier? Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public void InitPageData(AppUser currentUser)
        {
            InitPageData(currentUser, false);
        }

        /// <summary>
        /// The steps run in this order on purpose. Loading may go through tracking setters, so the
        /// flag is cleared only after loading. The copy is taken last, so it reflects the loaded
        /// state. Passing force reloads even an initialized model.
        /// </summary>
        public void InitPageData(AppUser currentUser, bool force)
        {
            if (!_isInitialized || force)
            {
                LoadDataFromDatabase(currentUser);

                ResetChanges();

                _isInitialized = true;

                _originalModel = WELRODOR.Utils.DeepCopy.Clone(this);
            }
        }

        public virtual void Save(AppUser currentUser)
        {
            if (HasChanged)
            {
                SaveDataToDatabase(currentUser);
                // The next InitPageData reloads from the database. _hasChanged stays set until
                // that reload clears it.
                _isInitialized = false;
            }
        }

        /// <summary>
        /// This function is intendend to be called whenever a value of a field (of which the change should be tracked) IS CHANGED in any way.
        /// (for example in a Set property or a public method which directly changes the field). Simply replace the assignment of the new
        /// value to the field by wrapping the new value with this function.
        /// This function checks wether the new value equals the old value. Returns the new value. If the values are not equal the function
        /// sets the internal _hasChanged flag.
        /// </summary>
        /// <typeparam name="T">type of the new value, must implement IEquatable for the type of the old value</typeparam>
        /// <param name="newValue">The new value</param>
        /// <param name="oldValue">The old value</param>
        /// <returns></returns>
        protected T TrackChange<T>(T newValue, T oldValue) where T : System.IEquatable<T>
        {
            // NULL == NULL!!
            if (newValue == null && oldValue == null) return newValue;
            // IEquatable needs on object to call its equals....
            if (newValue == null || !newValue.Equals(oldValue))
            {
                // A null new value with a non-null old one counts as a change, because Equals
                // cannot be called on null.
                ChangeDetected(); // set _hasChanged to true
            }
            return newValue;
        }

        /// <summary>
        /// same as above with the side effect of setting the changeFlag to true if the values are not equal.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="newValue"></param>
        /// <param name="oldValue"></param>
        /// <param name="localChangeFlag"></param>
        /// <returns></returns>
        protected T TrackChange<T>(T newValue, T oldValue, ref bool localChangeFlag) where T : System.IEquatable<T>
        {
            // NULL == NULL!!
            if (newValue == null && oldValue == null) return newValue;
            // IEquatable needs on object to call its equals....
            if (newValue == null || !newValue.Equals(oldValue))
            {
                ChangeDetected(); // set _hasChanged to true
                // This only ever sets the caller's flag to true. Clearing it is up to the caller.
                localChangeFlag = true;
            }

            return newValue;
        }

        /// <summary>
        /// A static field in a generic class exists once per TIdentifier, so each closed type gets
        /// its own logger.
        /// </summary>
        protected static readonly ILog log = LogManager.GetLogger(typeof(AbstractModelBase<TIdentifier>));
    }
}

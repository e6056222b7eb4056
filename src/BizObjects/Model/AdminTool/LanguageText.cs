/*
 * Holds one text plus a flag for using the standard text, and calls NotifyChange on the owning
 * model only when a setter receives a different value, so edits made here reach the model.
 */
using System;

namespace Veldabex.BizObjects.Model.AdminTool
{
    [Serializable]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class LanguageText
    {
        private string _text;
        private INotifyChange _model;
        /// <summary>
        /// Starts true, so a new instance reports the standard text until it is set otherwise.
        /// </summary>
        private bool _usesStandardText = true;

        public LanguageText(INotifyChange model)
        {
            this._model = model;
        }

        public string Text
        {
            get { return _text; }
            set
            {
                if (_text != value)
                {
                    _text = value;
                    _model.NotifyChange();
                }
            }
        }

        public bool UsesStandardText
        {
            get { return _usesStandardText; }
            set
            {
                if (_usesStandardText != value)
                {
                    _usesStandardText = value;
                    _model.NotifyChange();
                }
            }
        } 
    }
}

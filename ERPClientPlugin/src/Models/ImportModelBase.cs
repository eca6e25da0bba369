using MelnoTec.ERP.Util.DataImport;
using DevExpress.Mvvm;
using System;
using System.Collections.Generic;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    /// <summary>
    /// Abstract base for import configuration editors. Subclasses report their validity, type key,
    /// serialized configuration and template support, and call OnUpdateNeeded to raise UpdateNeeded
    /// when the host should refresh.
    /// </summary>
    abstract class ImportModelBase : ViewModelBase, IDisposable
    {
        public ImportModelBase()
        {
            // Every editor starts editable; callers switch it to read-only afterwards.
            this.IsReadOnly = false;
        }

        public bool IsReadOnly
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public abstract bool IsValid { get; }

        public abstract string ImportType { get; }

        public abstract string ConfigurationJson { get; }

        /// <summary>
        /// Returns true if it makes sense to call DoCreateTemplate.
        /// </summary>
        public abstract bool CanCreateTemplate { get; }

        /// <summary>
        /// Returns true if the editor has any customizable fields.
        /// </summary>
        public abstract bool HasFields { get; }

        public abstract void DoCreateTemplate(string name, IEnumerable<DataImportField> fields);

        public event EventHandler UpdateNeeded;

        protected void OnUpdateNeeded()
        {
            // With no subscribers the null-conditional call does nothing.
            UpdateNeeded?.Invoke(this, EventArgs.Empty);
        }

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// The base implementation only flips disposedValue on the first call; later calls do
        /// nothing here, and overriding classes add their own cleanup.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }
        #endregion
        public void Dispose()
        {
            Dispose(true);
        }
    }
}

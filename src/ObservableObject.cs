/*
 * Base for bindable objects: OnPropertyChanged raises PropertyChanged with the given name whenever
 * a handler is subscribed. Calls to VerifyPropertyName are kept only in DEBUG builds. It checks
 * that a name matches a real property and throws if the constructor flag asks for it.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace ModDownloader {
    public abstract class ObservableObject: INotifyPropertyChanged {
        protected ObservableObject(bool throwOnInvalidPropertyName = true) {
            ThrowOnInvalidPropertyName = throwOnInvalidPropertyName;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged == null)
                return;

            var e = new PropertyChangedEventArgs(propertyName);
            PropertyChanged(this, e);
        }


        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        public virtual void VerifyPropertyName(string propertyName)
        {
            if (TypeDescriptor.GetProperties(this)[propertyName] != null)
                return;

            string msg = "Invalid property name: " + propertyName;

            if (ThrowOnInvalidPropertyName)
                throw new Exception(msg);
        }

        /// <summary>
        /// Getter-only, so it is set once by the constructor; Mod and MainWindowViewModel both pass
        /// true.
        /// </summary>
        protected virtual bool ThrowOnInvalidPropertyName { get; }
    }
}

/*
 * Bindable row model holding an action, a key, a message and an include flag. Each property setter
 * stores the new value and raises PropertyChanged only when it differs from the current one. The
 * constructor sets the fields directly and raises nothing.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TELSAZO.Palette.Common
{
    internal class GenericDataItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Default is the enum's zero value, so an uninitialised RowAction reads as Default.
        /// </summary>
        internal enum RowAction
        {
            Default,
            List,
            Add
        }

        RowAction action;
        object key;
        string message;
        bool include;

        public GenericDataItem(RowAction action, object key, string message, bool include)
        {
            this.action = action;
            this.key = key;
            this.message = message;
            this.include = include;
        }

        public RowAction Action
        {
            get { return this.action; }
            set
            {
                if (value != this.action)
                {
                    this.action = value;
                    OnPropertyChanged();
                }
            }
        }

        public object Key
        {
            get { return this.key; }
            set
            {
                if (value != this.key)
                {
                    this.key = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Message
        {
            get { return this.message; }
            set
            {
                if (value != this.message)
                {
                    this.message = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool Include
        {
            get { return this.include; }
            set
            {
                if (value != this.include)
                {
                    this.include = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// CallerMemberName fills memberName with the calling property's name, for example
        /// "Include" when called from the Include setter, so each setter raises the right name
        /// without a string literal.
        /// </summary>
        void OnPropertyChanged([CallerMemberName] string memberName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(memberName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}

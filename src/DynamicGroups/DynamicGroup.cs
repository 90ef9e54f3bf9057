/*
 * A named view with an ID, an optional Statement filter and a list of matching sites. Equality and
 * hashing go by ID only, and only changes to Name raise PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using DalleRex.CommonData;

namespace DalleRex.DataBaseLibrary.DynamicGroups
{
    public class DynamicGroup : INotifyPropertyChanged
    {
        private PropertyChangedEventHandler _propertyChanged;
        public Statement Statement { get; set; }

        private string name = "";

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                // Raised on every set, even when the value is unchanged.
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Filled and emptied by RunViewMatch; callers change the list's contents rather than
        /// replacing it.
        /// </summary>
        public List<PWObject> MatchingSites { get; private set; }
        public bool HasStatement { get { return (Statement != null); } }
        public bool IsExpanded { get; set; }
        public Guid ID { get; set; }

        public DynamicGroup(string name):this(System.Guid.NewGuid() , name)
        {
        }

        /// <summary>
        /// Used when loading, so a saved view keeps its ID; the public constructor makes a new one
        /// instead.
        /// </summary>
        internal DynamicGroup(Guid id, string name)
        {
            ID = id;
            MatchingSites = new List<PWObject>();
            Name = name;
            IsExpanded = false;
        }

        /// <summary>
        /// Two views with the same ID are equal even if their names or statements differ.
        /// </summary>
        public override bool Equals(object obj)
        {
            return (obj is DynamicGroup && this.ID == ((DynamicGroup) obj).ID);
        }

        public override int GetHashCode()
        {
            return this.ID.ToString().GetHashCode();
        }

        /// <summary>
        /// The copy shares Statement, MatchingSites and the PropertyChanged subscribers with the
        /// original.
        /// </summary>
        public DynamicGroup ShallowCopy()
        {
            return (DynamicGroup)this.MemberwiseClone();
        }

        /// <summary>
        /// Only Statement is copied, when there is one. MatchingSites stays shared with the
        /// original.
        /// </summary>
        public DynamicGroup DeepCopy()
        {
            var topCopy = (DynamicGroup)this.MemberwiseClone();
            topCopy.Statement = this.HasStatement ? this.Statement.DeepCopy() : null;
            return topCopy;
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _propertyChanged += value; }
            remove { _propertyChanged -= value; }
        }

        private void OnPropertyChanged(string name)
        {
            if (_propertyChanged != null)
            {
                _propertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}

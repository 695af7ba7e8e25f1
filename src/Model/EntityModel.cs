/*
 * A bindable view of an entity snapshot. It copies the snapshot's name and identifiers at
 * construction, and raises change notifications when its identifiers or selection state change.
 */
namespace SolsaVels.Profiler.Client.Model
{
    using System;
    using System.Collections.Generic;
    using Caliburn.Core;
    using SolsaVels.Profiler.BackEnd.Bridge;

    [Serializable]
    public class EntityModel : PropertyChangedBase
    {
        private string _name;
        private IList<string> _identifiers;
        private bool _isSelected;

        public EntityModel(IEntitySnapshot entitySnapshot)
        {
            Name = entitySnapshot.Name;
            // The identifiers are copied into a new list, so later changes to the snapshot's
            // sequence don't reach this model.
            Identifiers = new List<string>(entitySnapshot.Identifiers);
        }

        /// <summary>
        /// Set only in the constructor, so it raises no change notification.
        /// </summary>
        public string Name
        {
            get { return _name; }
            private set { _name = value; }
        }

        public IList<string> Identifiers
        {
            set
            {
                _identifiers = value;
                NotifyOfPropertyChange("Identifiers");
            }
            get
            {
                return _identifiers;
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                NotifyOfPropertyChange("IsSelected");
            }
        }
    }
}

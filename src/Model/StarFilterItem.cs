/*
 * One colour option in a starred-session filter: a brush plus an active flag. Only IsActive raises
 * change notification, so replacing the brush after construction will not refresh bindings.
 */
using System.Windows.Media;
using Caliburn.Core;

namespace SolsaVels.Profiler.Client.Model
{
    public class StarFilterItem : PropertyChangedBase
    {
        private SolidColorBrush brush;
        private bool isActive;

        public StarFilterItem(SolidColorBrush brush, bool isActive)
        {
            Brush = brush;
            IsActive = isActive;
        }

        public SolidColorBrush Brush
        {
            get { return brush; }
            set { brush = value; }
        }

        public bool IsActive
        {
            get { return isActive; }
            set
            {
                isActive = value;
                NotifyOfPropertyChange("IsActive");
            }
        }
    }
}

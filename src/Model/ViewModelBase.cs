/*
 * Common base for the client's view models, giving them property-change notification through
 * Caliburn's PropertyChangedBase.
 */
using Caliburn.Core;

namespace SolsaVels.Profiler.Client.Model
{
    public abstract class ViewModelBase : PropertyChangedBase
    {
        protected ViewModelBase()
        {
        }
    }
}

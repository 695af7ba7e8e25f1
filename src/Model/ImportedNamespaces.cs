/*
 * Namespaces that files import while using nothing from them (StatementModel, StatementAlert,
 * StatisticDetailsView, GoToSessionContextMenu, DiffView and the filter views). Declared here so
 * that those using lines compile.
 */
namespace SolsaVels.Profiler.Client.TextEditor
{
}

namespace SolsaVels.Profiler.Client.Presenters
{
}

namespace SolsaVels.Profiler.Client.Model.Statistics
{
}

namespace SolsaVels.Profiler.Client.Features.SettingsWindowFeatures
{
}

namespace SolsaVels.Profiler.Client.Infrastructure.SettingsModels
{
}

namespace SolsaVels.Profiler.Client.Services.Communications
{
}

namespace SolsaVels.Profiler.Client.Messages
{
}

namespace SolsaVels.Profiler.Client.Filtering.FilterRenderer
{
}

namespace SolsaVels.Profiler.Client.Model.Filtering.Capabilities
{
}

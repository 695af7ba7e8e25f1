/*
 * Shows the execution plan of one statement in a dialog. The plan is fetched live over the current
 * connection or read from a saved .sqlplan XML file. Both GetQueryPlan and LoadQueryPlan then call
 * InitializeStepsModel and then AnalyzeStepCost, which flattens the step tree into Steps and flags
 * the most expensive steps; this order matters because AnalyzeStepCost reads Steps. The live path
 * picks its show-plan service by a naming convention found through reflection. When no connection
 * is configured, Retry opens the connection editor and loops back into GetQueryPlan.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using Caliburn.Core;
using System.Reflection;
using SolsaVels.Profiler.BackEnd.Infrastructure.Connections;
using SolsaVels.Profiler.BackEnd.Profiles;
using SolsaVels.Profiler.Client.Tracking;
using SolsaVels.Profiler.Client.Services.QueryPlan;
using SolsaVels.Profiler.Client.Views;
using SolsaVels.Profiler.Client.Views.QueryPlan;
using SolsaVels.Profiler.Client.Services;
using SolsaVels.Profiler.Client.Model.Connections;
using SolsaVels.Profiler.BackEnd.Extensions;
using log4net;
using Microsoft.Win32;
using System.Windows;
using System.Xml.Linq;

namespace SolsaVels.Profiler.Client.Model.QueryPlan
{
    public class QueryPlanModel : DialogPresenter
    {
        /// <summary>
        /// This is a fraction of all steps, rounded up. For 30 steps, Math.Ceiling(1.5) gives 2
        /// costly steps. For 1 step it gives 1, and for 0 steps it gives 0.
        /// </summary>
        private const double PercentOfCostlyItems = 0.05;

        private readonly ITrackingService trackingService;
        private QueryPlanStepModel selectedStep;
        private bool displayZoomPanel;
        private IList<QueryPlanStepModel> steps;
        /// <summary>
        /// Becomes true on the first toggle, and nothing here sets it back to false.
        /// </summary>
        private bool userHasHiddenZoomPanel;
        private IStatementModel statement;
        private ILog log = LogManager.GetLogger(typeof(QueryPlanModel));

        public QueryPlanModel(IStatementModel statement, ITrackingService trackingService) : base(new QueryPlanView())
        {
            this.trackingService = trackingService;
            Statement = statement;
        }


        public bool DisplayZoomPanel
        {
            get { return displayZoomPanel; }
            set
            {
                displayZoomPanel = value;
                NotifyOfPropertyChange(() => DisplayZoomPanel);
            }
        }

        public bool UserHasHiddenZoomPanel
        {
            get { return userHasHiddenZoomPanel; }
            private set { userHasHiddenZoomPanel = value; }
        }

        public void ToggleZoomPanel()
        {
            UserHasHiddenZoomPanel = true;
            DisplayZoomPanel = !DisplayZoomPanel;
        }

        private IStatementModel Statement
        {
            get { return statement; }
            set { statement = value; }
        }

        public IList<QueryPlanStepModel> Steps
        {
            get { return steps; }
            set 
            { 
                steps = value; 
                NotifyOfPropertyChange(()=> Steps);
            }
        }

        public QueryPlanStepModel SelectedStep
        {
            get { return selectedStep; }
            set
            {
                selectedStep = value;
                NotifyOfPropertyChange("SelectedStep");
            }
        }
  
        public void SelectedStepChanged(QueryPlanStepModel step)
        {
            SelectedStep = step;
        }

        /// <summary>
        /// Finds the available connection definition whose ClassName matches, takes the runtime
        /// type name of that definition, and replaces "ConnectionDefinition" with
        /// "ShowPlanService". For example, FooConnectionDefinition maps to FooShowPlanService. It
        /// then looks for a type with that simple name in the executing assembly. First throws if
        /// no definition matches, and a NotSupportedException is thrown if no service type exists.
        /// </summary>
        private static Type InferServiceTypeFromConnection(ConnectionInfo connection)
        {
            var connectionTypeName = Profile.Current.GetAvailableConnectionTypes()
                .First(x => x.ClassName == connection.ConnectionTypeName)
                .GetType().Name;

            var serviceTypeName = connectionTypeName.Replace("ConnectionDefinition", "ShowPlanService");

            var serviceType = Assembly.GetExecutingAssembly().GetTypes().FirstOrDefault(x => x.Name == serviceTypeName);

            if (serviceType == null)
                throw new NotSupportedException(string.Format("Unable to locate an implementation of {2} that supports {0}. Expected to find a type named {1}. ", connectionTypeName, serviceTypeName, typeof(IShowPlanService).Name));
            return serviceType;
        }

        /// <summary>
        /// Returns true only when a plan was loaded into Steps. A failed connection build returns
        /// false with no message. Errors from the service-type lookup are raised outside the try
        /// block, so they reach the caller.
        /// </summary>
        public bool GetQueryPlan()
        {
            var connectionInfo = UserSettings.Default.CurrentConnection;
            if (connectionInfo == null)
                return Retry();

            var serviceType = InferServiceTypeFromConnection(connectionInfo);

            var connectionResult = ConnectionBuilder.BuildConnectionFromInfo(connectionInfo);
            if (connectionResult.WasSuccessful)
            {
                using (var connection = connectionResult.Connection)
                {
                    // Replaces the built connection's string with the one stored in settings.
                    connection.ConnectionString = connectionInfo.ConnectionString;
                    var query = Statement.Text;
    
                    // The service type must have a constructor taking the query text and the
                    // connection, in that order.
                    var service = (IShowPlanService)Activator.CreateInstance(serviceType, query, connection);

                    QueryPlanStep rootStep;
                    try
                    {
                        // Opens the connection only if it is not already open. The using block
                        // disposes it on every exit path.
                        if(connection.State != ConnectionState.Open)
                            connection.Open();

                        rootStep = service.GetPlan();
                    }
                    catch(Exception e)
                    {
                        // Any failure while opening or fetching is logged, shown to the user and
                        // reported as false. Steps keeps its previous value.
                        log.Error("Could not get query plan", e);
                        MessageBox.Show(e.Message, "Could not get query plan", MessageBoxButton.OK, MessageBoxImage.Hand);
                        return false;
                    }

                    InitializeStepsModel(rootStep);

                    AnalyzeStepCost();

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Works on a copy so that sorting does not reorder Steps, which keeps tree order. Sorting
        /// ascending and then reversing gives a descending list. Models are rebuilt on every load,
        /// so no earlier IsCostly flags remain.
        /// </summary>
        private void AnalyzeStepCost()
        {
            var stepsByCostDescending = Steps.ToList(); // make a non-lazy disconnected copy.
            stepsByCostDescending.Sort(QueryStepsComparer);
            stepsByCostDescending.Reverse();

            var countOfCostlyItems = (int)Math.Ceiling(stepsByCostDescending.Count*PercentOfCostlyItems);

            foreach (var costlyItem in stepsByCostDescending.Take(countOfCostlyItems))
            {
                costlyItem.IsCostly = true;
            }
        }

        /// <summary>
        /// A root with exactly one child is skipped, and that child becomes the top. Wrapping the
        /// top node builds the whole model tree recursively. For top R with children A and B, where
        /// A has child A1, Steps becomes [R, A, B, A1].
        /// </summary>
        private void InitializeStepsModel(QueryPlanStep rootStep)
        {
            var rootModel = rootStep.Children.Count() == 1
                            ? new QueryPlanStepModel(rootStep.Children.First())
                            : new QueryPlanStepModel(rootStep);
            var allSteps = GetAllStepsFromRoot(rootModel);
            allSteps.Insert(0, rootModel);
            Steps = allSteps;
        }

        /// <summary>
        /// Orders steps by ascending numeric cost, parsed with the invariant culture. An empty or
        /// unparsable cost counts as 0, so it ties with a real cost of 0.
        /// </summary>
        private static int QueryStepsComparer(QueryPlanStepModel x, QueryPlanStepModel y)
        {
            double costX;
            var parsedX = double.TryParse(x.Cost, NumberStyles.Float, CultureInfo.InvariantCulture, out costX);
            if(!parsedX)
            {
                costX = 0;
            }

            double costY;
            var parsedY = double.TryParse(y.Cost, NumberStyles.Float, CultureInfo.InvariantCulture, out costY);
            if(!parsedY)
            {
                costY = 0;
            }

            if(costX == costY)
            {
                return 0;
            }

            return costX > costY ? 1 : -1;
        }


        /// <summary>
        /// Lists each node's direct children first and then recurses into each child. The result is
        /// grouped by parent, not strict pre-order, and does not include the root.
        /// </summary>
        private static List<QueryPlanStepModel> GetAllStepsFromRoot(QueryPlanStepModel root)
        {
            var steps = new List<QueryPlanStepModel>();
            steps.AddRange(root.Children);
            foreach (var step in root.Children)
            {
                steps.AddRange(GetAllStepsFromRoot(step));
            }
            return steps;
        }

        /// <summary>
        /// The service is built with an empty query and no connection because it only parses the
        /// file here. Cancelling the dialog returns false.
        /// </summary>
        public bool LoadQueryPlan()
        {
            var loader = new SqlServerShowPlanService(string.Empty, null);
            var openFile = new OpenFileDialog
            {
                CheckFileExists = true,
                Filter = "SQL Query Plan|*.sqlplan",
                Title = Profile.CurrentProfileDisplayName
            };
            if (openFile.ShowDialog() != true)
                return false;
            XDocument planToLoad;
            using (var openStream = openFile.OpenFile())
            {
                // DTDs are ignored and no resolver is set, so no external resources are fetched
                // while reading the plan.
                var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                using (var reader = XmlReader.Create(new StreamReader(openStream), settings))
                    planToLoad = XDocument.Load(reader);
            }
            var rootStep = loader.LoadPlanFrom(planToLoad);

            InitializeStepsModel(rootStep);
            AnalyzeStepCost();

            return true;
        }

        /// <summary>
        /// Returns false if the editor is cancelled or returns no result. Otherwise GetQueryPlan
        /// re-reads settings, and if the connection is still missing it opens the editor again.
        /// </summary>
        public bool Retry()
        {
            var editConnection = new EditConnectionPresenter(new EditConnectionView(), trackingService);
            if (editConnection.ShowDialog().GetValueOrDefault(false) == false)
                return false;

            return GetQueryPlan();
        }
    }
}

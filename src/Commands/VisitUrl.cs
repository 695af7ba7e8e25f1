using System;
using System.Diagnostics;

namespace SolsaVels.Profiler.Client.Commands
{
    public class VisitUrl : CommandBase
    {
        /// <summary>
        /// Run method
        /// </summary>
        /// <param name="parameter">-string-</param>
        public override void Execute(object parameter)
        {
            try
            {
                Process.Start((string)parameter);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Can this method run?
        /// </summary>
        /// <returns>True</returns>
        public override bool CanExecute(object parameter)
        {
            return (true);
        }
    }
}

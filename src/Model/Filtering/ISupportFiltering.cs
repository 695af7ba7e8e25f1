/*
 * Lets a model report whether filtering applies and register a callback for when that changes.
 */
using System;

namespace SolsaVels.Profiler.Client.Model
{
	public interface ISupportFiltering
	{
		bool FilteringSupported { get; }
		void CallWhenFilteringSupportedChanged(Action action);
	}
}

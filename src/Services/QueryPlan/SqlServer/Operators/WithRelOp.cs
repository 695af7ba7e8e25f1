/*
 * Adds one child step for every direct RelOp child, in document order, and does nothing else. The
 * empty subclasses only give showplan element names a class that ElementOperationService can find.
 * All of them share this behavior.
 */
using System.Xml.Linq;

namespace SolsaVels.Profiler.Client.Services.QueryPlan.SqlServer.Operators
{
	public class WithRelOp : AbstractElementOperation
	{
		public override void Generate(XElement element, QueryPlanStep step, IElementOperationService service)
		{
			foreach (var relOp in element.Elements(ns + "RelOp"))
			{
				step.Add(service.Generate(relOp));
			}
		}
	}

	public class Bitmap : WithRelOp { }
	public class Collapse : WithRelOp { }
	public class Concat : WithRelOp { }
	public class CreateIndex : WithRelOp { }
	public class Extension : WithRelOp { }
	public class Generic : WithRelOp { }
	public class Hash : WithRelOp { }
	public class Merge : WithRelOp { }
	public class MergeInterval : WithRelOp { }
	public class NestedLoops : WithRelOp { }
	public class OnlineIndex : WithRelOp { }
	public class Parallelism : WithRelOp { }
	public class RemoteFetch : WithRelOp { }
	public class RemoteModify : WithRelOp { }
	public class RemoteQuery : WithRelOp { }
	public class RemoteRange : WithRelOp { }
	public class RemoteScan : WithRelOp { }
	public class Segment : WithRelOp { }
	public class Sequence : WithRelOp { }
	public class Sort : WithRelOp { }
	public class Spool : WithRelOp { }
	/// <summary>
	/// RowCountSpool and Split behave the same as Spool, which adds nothing of its own.
	/// </summary>
	public class RowCountSpool : Spool {}
	public class Split : Spool {}
	public class Update : WithRelOp { }
}

/*
 * Writes a JSON token to a text writer as indented JSON, using one tab per nesting level.
 */
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SolsaVels.Profiler.Client.Model.Reports
{
    public static class JsonExtensions
    {
        [System.CLSCompliant(false)]
        public static void WriteJson(this JToken obj, TextWriter writer)
        {
            var jsonTextWriter = new JsonTextWriter(writer)
                                 {
                                     Indentation = 1,
                                     IndentChar = '\t',
                                     Formatting = Formatting.Indented
                                 };
            obj.WriteTo(jsonTextWriter);
            // The JSON writer is flushed but not disposed, so the caller's writer stays open. The
            // caller's writer is flushed too, so the text reaches its target.
            jsonTextWriter.Flush();
            writer.Flush();
        }
    }
}

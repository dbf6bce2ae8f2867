// Stand-in for the FlutterCsharpRpc package, which no registry here serves. It hands the
// JSON-RPC 2.0 protocol (Content-Length framing, JSON bodies) on to StreamJsonRpc.
using System;
using System.Threading.Tasks;
using StreamJsonRpc;

namespace FlutterCsharpRpc
{
    public static class CsharpRpcServer
    {
        /// <summary>
        /// Serves the public methods of target over standard output and standard input. The task
        /// completes when standard input ends.
        /// </summary>
        public static async Task StartAsync(object target)
        {
            JsonRpc rpc = JsonRpc.Attach(Console.OpenStandardOutput(), Console.OpenStandardInput(), target);
            await rpc.Completion;
        }
    }
}

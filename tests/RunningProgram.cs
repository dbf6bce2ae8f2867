using System;
using System.Diagnostics;
using StreamJsonRpc;

/// <summary>
/// Starts the built program as a child process, as the Flutter app does, and attaches a JSON-RPC
/// client to its standard input and output. Disposing ends its standard input, which stops it.
/// </summary>
public sealed class RunningProgram : IDisposable
{
    private readonly Process process;

    public JsonRpc Rpc { get; }

    public RunningProgram()
    {
        process = Process.Start(new ProcessStartInfo("dotnet", "EvsaRel.dll")
        {
            WorkingDirectory = AppContext.BaseDirectory,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        });
        process.BeginErrorReadLine();
        Rpc = JsonRpc.Attach(process.StandardInput.BaseStream, process.StandardOutput.BaseStream);
    }

    public void Dispose()
    {
        Rpc.Dispose();
        process.WaitForExit();
        process.Dispose();
    }
}

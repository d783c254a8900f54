using System.Diagnostics;

namespace DNP3ConfigLoader;

public static class AdapterInitializer
{
    /// <summary>
    /// Launches a separate instance of the host console application and sends init commands
    /// for each adapter via stdin.
    /// </summary>
    public static void InitializeAdapters(ProcessParameters processParams)
    {
        // Without a usable console path nothing is launched and no adapter is initialized; this is
        // reported as a warning, not an error.
        if (string.IsNullOrWhiteSpace(processParams.Settings.ConsolePath) || !File.Exists(processParams.Settings.ConsolePath))
        {
            Console.WriteLine("     WARNING: host console application not found. Skipping adapter initialization.");
            return;
        }

        Console.WriteLine();
        Console.WriteLine("Initializing adapters...");

        ProcessStartInfo startInfo = new()
        {
            FileName = processParams.Settings.ConsolePath,
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            CreateNoWindow = true,
            WorkingDirectory = Path.GetDirectoryName(processParams.Settings.ConsolePath) ?? Environment.CurrentDirectory
        };

        try
        {
            using Process? process = Process.Start(startInfo);

            if (process is null)
            {
                Console.WriteLine($"       ERROR: Failed to start \"{processParams.Settings.ConsolePath}\", check the path and permissions.");
                return;
            }

            bool connected = false;
            object ioLock = new();

            // Both readers share the same connected flag and lock, so either stdout or stderr can
            // report the connection, and console echoes never interleave with stdin writes.
            System.Threading.Thread stdoutThread = new(() => ReadOutput(process.StandardOutput, Console.Out, ref connected, ioLock)) { IsBackground = true };
            System.Threading.Thread stderrThread = new(() => ReadOutput(process.StandardError, Console.Error, ref connected, ioLock)) { IsBackground = true };

            stdoutThread.Start();
            stderrThread.Start();

            Console.WriteLine($"Waiting for connection to {processParams.Settings.HostService}...");

            // Wait up to about five seconds (50 polls of 100 ms) for a reader thread to see a
            // "connected" line; this loop exits early as soon as the flag is set.
            for (int i = 0; !connected && i < 50; i++)
                System.Threading.Thread.Sleep(100);

            int commandDelayMilliseconds = processParams.Settings.CommandDelayMilliseconds;

            if (connected)
            {
                // Send init commands in batches, flushing and pausing after each batch
                const int batchSize = 20;
                int commandCount = 0;

                foreach (string acronym in processParams.ProcessedAcronyms)
                {
                    Console.WriteLine();
                    Console.WriteLine($"    Initializing adapter for device: {acronym}...");
                    Console.WriteLine();

                    try
                    {
                        lock (ioLock)
                            process.StandardInput.WriteLine($"init {acronym}");
                    }

                    catch (Exception ex)
                    {
                        Console.WriteLine($"    WARNING: Failed to send command: {ex.Message}");
                        // A failed write means stdin is no longer usable, so the remaining
                        // acronyms are skipped rather than retried one by one.
                        break;
                    }

                    commandCount++;

                    // Every 20th command is flushed and followed by the configured delay, so 45
                    // acronyms give flushes after 20 and 40, plus a final one for the last 5.
                    if (commandCount % batchSize == 0)
                    {
                        FlushCommands(process, ioLock);
                        System.Threading.Thread.Sleep(commandDelayMilliseconds);
                    }
                }

                // Flush remaining commands not covered by the batch-boundary flush above
                if (commandCount % batchSize != 0)
                {
                    FlushCommands(process, ioLock);
                    System.Threading.Thread.Sleep(commandDelayMilliseconds);
                }

                Console.WriteLine();
                // This counts the commands sent; acronyms left unsent after a write failure are not
                // included.
                Console.WriteLine($"Initialized {commandCount:N0} adapters.");
            }
            else
            {
                Console.WriteLine($"WARNING: Never detected connection to {processParams.Settings.HostService}, adapter initializations may not have succeeded.");
            }

            // Close stdin while holding the lock so no concurrent write can occur
            try
            {
                lock (ioLock)
                    process.StandardInput.Close();
            }

            catch
            {
                // ignored
            }

            // The console is killed once stdin is closed; the wait uses the configured timeout so
            // a hung exit cannot block forever.
            process.Kill();
            process.WaitForExit(processParams.Settings.ProcessTimeoutMilliseconds);

            // Joins are bounded because the readers are background threads and may still be
            // blocked on a pipe read.
            stdoutThread.Join(1000);
            stderrThread.Join(1000);

            process.StandardOutput.Close();
            process.StandardError.Close();
        }

        catch (Exception ex)
        {
            Console.WriteLine($"       ERROR: Failed to initialize adapters: {ex.Message}");
        }

        Console.WriteLine();
    }

    /// <summary>
    /// Reads lines from a child process pipe and writes DNP3 and connection related lines to the
    /// given output until the connection is established.
    /// </summary>
    /// <param name="pipe">The stdout or stderr stream to read from.</param>
    /// <param name="output">The console stream to write filtered output to.</param>
    /// <param name="connected">Shared flag; set to <c>true</c> when the "Connected" message is detected, after which output is no longer written.</param>
    /// <param name="ioLock">Lock object used to serialize console writes with other stdin operations.</param>
    /// <remarks>
    /// This method runs on a background thread and exits silently when the pipe is closed.
    /// </remarks>
    private static void ReadOutput(StreamReader pipe, TextWriter output, ref bool connected, object ioLock)
    {
        try
        {
            while (true)
            {
                string? line = pipe.ReadLine();

                if (line is null)
                    break;

                // Once connected, lines are still drained from the pipe but no longer echoed, so
                // the child cannot stall on a full output buffer.
                if (!connected)
                {
                    string filteredLine = line.Trim().ToLowerInvariant();

                    // Only lines mentioning dnp3 or connect are echoed; matching is
                    // case-insensitive because the line was lowered.
                    if (filteredLine.Contains("dnp3") || filteredLine.Contains("connect"))
                    {
                        lock (ioLock)
                        {
                            output.WriteLine($"        {line}");
                            output.Flush();
                        }
                    }

                    // A "disconnected" line contains "connected" too, but does not set the flag.
                    if (filteredLine.Contains("connected") && !filteredLine.Contains("disconnected"))
                        connected = true;
                }
            }
        }

        catch
        {
            // ignored – process exited while pipe was still open
        }
    }

    /// <summary>
    /// Flushes buffered stdin writes.  Called after each batch of init commands.
    /// </summary>
    private static void FlushCommands(Process process, object ioLock)
    {
        try
        {
            lock (ioLock)
                process.StandardInput.Flush();
        }

        catch (Exception ex)
        {
            Console.WriteLine($"    WARNING: Failed to flush stdin: {ex.Message}");
        }
    }
}

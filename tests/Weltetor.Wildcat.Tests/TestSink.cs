using System.Collections.Concurrent;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace Weltetor.Wildcat.Tests;

/// <summary>
/// Keeps every Serilog event written through the logger it creates.
/// </summary>
public class TestSink : ILogEventSink
{
    public ConcurrentQueue<LogEvent> Events { get; } = new();

    public ILogger CreateLogger() => new LoggerConfiguration()
        .MinimumLevel.Verbose()
        .Enrich.FromLogContext()
        .WriteTo.Sink(this)
        .CreateLogger();

    public void Emit(LogEvent logEvent) => Events.Enqueue(logEvent);
}

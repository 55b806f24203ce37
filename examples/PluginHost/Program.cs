// Does the Intel Connect service's part for a plug-in: loads the plug-in named by the argument,
// starts it and runs the requests read from standard input, one a line: an executer's name and the
// request's JSON. Responses (JSON), events ("event <topic> <JSON>") and cancellations
// ("cancel <topic> <code> <reason>") go to standard output, the log to standard error.
// At the end of the input the plug-in is stopped and shut down.
using Intel.IntelConnect.IPC.Attributes;
using Intel.IntelConnect.IPC.CommonTypes;
using Intel.IntelConnect.IPC.Events.Service;
using Intel.IntelConnect.IPC.v1.Executer;
using Intel.IntelConnect.PluginCommon.v1;
using Intel.IntelConnect.Utils;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Reflection;
using System.Text.Json;

// Host and plug-in share these assemblies: load them first, as PluginLoader skips what is loaded.
_ = new[] { typeof(IPluginSetup), typeof(IServiceCollection), typeof(ServiceProvider), typeof(ILogger) };

var plugin = PluginLoader.LoadPlugin(Path.GetFullPath(args[0]));
var setup = (IPluginSetup)Activator.CreateInstance(PluginLoader.GetTypes(typeof(IPluginSetup), plugin).First());
var executers = PluginLoader.GetTypes(typeof(IRequestExecuter), plugin)
    .ToDictionary(type => type.GetCustomAttribute<ExecuterAttribute>().Name);

var services = new ServiceCollection()
    .AddLogging(builder => builder.AddConsole(options => options.LogToStandardErrorThreshold = LogLevel.Trace))
    .AddSingleton(new CancellationTokenSource());
var provider = await setup.Initialize(services);
await setup.Start();

var dispatcher = new ConsoleEventDispatcher();
while (Console.ReadLine() is { } line)
{
    var request = line.Split(' ', 2, StringSplitOptions.TrimEntries);
    if (request[0].Length == 0)
        continue;
    try
    {
        var executer = (IRequestExecuter)ActivatorUtilities.CreateInstance(provider, executers[request[0]]);
        Console.WriteLine(await executer.ExecuteRequestAsync(request.Length > 1 ? request[1] : "{}", dispatcher));
    }
    catch (Exception ex)
    {
        Console.WriteLine($"error {request[0]}: {ex.Message}");
    }
}

await setup.Stop();
await setup.Shutdown();

class ConsoleEventDispatcher : IEventDispatcher
{
    public Task<bool> DispatchEventAsync(EventMessageHeader eventMessage)
    {
        Console.WriteLine($"event {eventMessage.Topic} {JsonSerializer.Serialize(eventMessage, eventMessage.GetType(), MessageSerializer.Options)}");
        return Task.FromResult(true);
    }

    public Task CancelEventAsync(string topic, string reason, int code)
    {
        Console.WriteLine($"cancel {topic} {code} {reason}");
        return Task.CompletedTask;
    }
}

/*
 * Stand-in for the Windows service control manager, for one service at a time.
 *   ServiceHost run Service.exe [args]   runs the assembly's entry point as the manager would: its
 *                                        ServiceBase.Run starts the services (OnStart), then this
 *                                        answers control requests on the loopback port.
 *   ServiceHost status|start|stop NAME   as "sc query / start / stop".
 *   ServiceHost control NAME N           as "sc control": OnCustomCommand(N).
 * The port is the SCM_STANDIN_PORT setting (see ServiceControlChannel).
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceProcess;

namespace ServiceHostStandIn
{
    public static class Program
    {
        private const BindingFlags hidden = BindingFlags.NonPublic | BindingFlags.Instance;
        private static string[] startArgs = new string[0];
        private static bool running = false;

        public static int Main(string[] args)
        {
            if (args.Length >= 2 && args[0] == "run")
            {
                Assembly service = Assembly.LoadFrom(args[1]);
                startArgs = new string[args.Length - 2];
                Array.Copy(args, 2, startArgs, 0, startArgs.Length);
                // Mono's ServiceBase.Run hands the services to this callback, as mono-service does.
                FieldInfo callback = typeof(ServiceBase).GetField("RunService", BindingFlags.NonPublic | BindingFlags.Static);
                callback.SetValue(null, Delegate.CreateDelegate(callback.FieldType,
                    typeof(Program).GetMethod("runServices", BindingFlags.NonPublic | BindingFlags.Static)));
                MethodInfo main = service.EntryPoint;
                main.Invoke(null, main.GetParameters().Length == 0 ? null : new object[] { startArgs });
                return 0;
            }
            if (args.Length >= 2 && (args[0] == "status" || args[0] == "start" || args[0] == "stop" || args[0] == "control"))
            {
                string verb = args[0] == "control" ? "command" : args[0];
                string answer = ServiceControlChannel.Request(verb + " " + args[1] + (args.Length > 2 ? " " + args[2] : ""));
                Console.WriteLine(answer ?? "The service is not running (no host answers).");
                return answer == null || answer.StartsWith("ERR") ? 1 : 0;
            }
            Console.Error.WriteLine("usage: ServiceHost run SERVICE.exe [args] | status|start|stop NAME | control NAME N");
            return 2;
        }

        private static void runServices(ServiceBase[] services)
        {
            // The services start one after another on this thread before the port opens, so a
            // request made while OnStart runs finds no host. Windows starts them on threads of
            // their own.
            start(services);
            TcpListener listener = new TcpListener(IPAddress.Loopback, ServiceControlChannel.Port);
            listener.Start();
            Console.WriteLine("Service " + services[0].ServiceName + " running; control port " + ServiceControlChannel.Port);
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    string line = new StreamReader(stream).ReadLine() ?? "";
                    StreamWriter writer = new StreamWriter(stream);
                    writer.WriteLine(answer(services, line.Split(' ')));
                    writer.Flush();
                }
            }
        }

        private static string answer(ServiceBase[] services, string[] request)
        {
            ServiceBase service = request.Length > 1 ? Array.Find(services, s => s.ServiceName == request[1]) : null;
            if (service == null)
                return "ERR the specified service does not exist as an installed service";
            try
            {
                switch (request[0])
                {
                    case "status":
                        // Only Running or Stopped is ever reported, and the change is immediate,
                        // with none of the pending states Windows reports in between.
                        return running ? "Running" : "Stopped";
                    case "start":
                        if (running)
                            return "ERR an instance of the service is already running";
                        start(services);
                        return "OK";
                    case "stop":
                        if (!running)
                            return "ERR the service has not been started";
                        // Every hosted service is stopped, whichever one was named, where Windows
                        // stops only the named service.
                        foreach (ServiceBase s in services)
                            typeof(ServiceBase).GetMethod("OnStop", hidden).Invoke(s, null);
                        running = false;
                        Console.WriteLine("Service " + service.ServiceName + " stopped");
                        return "OK";
                    case "command":
                        if (!running)
                            return "ERR the service has not been started";
                        // Any integer reaches OnCustomCommand here, while Windows accepts custom
                        // commands only from 128 to 255.
                        typeof(ServiceBase).GetMethod("OnCustomCommand", hidden).Invoke(service, new object[] { int.Parse(request[2]) });
                        return "OK";
                    default:
                        return "ERR unknown request";
                }
            }
            catch (Exception e)
            {
                return "ERR " + (e.InnerException ?? e).Message.Replace('\n', ' ');
            }
        }

        private static void start(ServiceBase[] services)
        {
            foreach (ServiceBase s in services)
                typeof(ServiceBase).GetMethod("OnStart", hidden).Invoke(s, new object[] { startArgs });
            running = true;
        }
    }
}

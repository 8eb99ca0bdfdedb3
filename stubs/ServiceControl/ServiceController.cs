/*
 * Stand-in for System.ServiceProcess.ServiceController, which Mono does not implement on Linux.
 * It talks to the service host stand-in (stubs/ServiceHost) over a loopback TCP port. With no
 * host answering, a service is Stopped and Start fails as it does for a service not installed.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    public class ServiceController : IDisposable
    {
        private readonly string serviceName;

        public ServiceController(string name)
        {
            serviceName = name;
        }

        public ServiceControllerStatus Status
        {
            get
            {
                string answer = ServiceControlChannel.Request("status " + serviceName);
                // A service the host does not know, or no host at all, reads as Stopped here,
                // where the framework's class throws InvalidOperationException. Each read also
                // asks again, where the framework keeps the status until Refresh.
                if (answer == null || answer.StartsWith("ERR"))
                    return ServiceControllerStatus.Stopped;
                return (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), answer);
            }
        }

        public void Start()
        {
            send("start");
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime end = DateTime.UtcNow + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.UtcNow > end)
                    throw new TimeoutException("Time out has expired and the operation has not been completed.");
                Thread.Sleep(250);
            }
        }

        public void ExecuteCommand(int command)
        {
            send("command " + command);
        }

        /// <summary>
        /// Close does nothing here; the framework's class releases its handle to the service
        /// manager.
        /// </summary>
        public void Close()
        {
        }

        public void Dispose()
        {
        }

        private void send(string verb)
        {
            string[] words = verb.Split(' ');
            string request = words[0] + " " + serviceName + (words.Length > 1 ? " " + words[1] : "");
            string answer = ServiceControlChannel.Request(request);
            if (answer != "OK")
                throw new InvalidOperationException("Cannot " + words[0] + " service " + serviceName + " on computer '.': "
                    + (answer ?? "the service is not installed."));
        }
    }

    /// <summary>
    /// One request line, one answer line, on 127.0.0.1 at the port in the environment variable
    /// SCM_STANDIN_PORT (default 23230).
    /// </summary>
    public static class ServiceControlChannel
    {
        public static int Port
        {
            get
            {
                string setting = Environment.GetEnvironmentVariable("SCM_STANDIN_PORT");
                return string.IsNullOrEmpty(setting) ? 23230 : int.Parse(setting);
            }
        }

        /// <summary>The answer, or null when no host answers.</summary>
        public static string Request(string line)
        {
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, Port);
                    NetworkStream stream = client.GetStream();
                    StreamWriter writer = new StreamWriter(stream);
                    writer.WriteLine(line);
                    writer.Flush();
                    return new StreamReader(stream).ReadLine();
                }
            }
            catch (SocketException)
            {
                return null;
            }
            catch (IOException)
            {
                return null;
            }
        }
    }
}

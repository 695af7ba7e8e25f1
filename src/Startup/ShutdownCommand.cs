/*
 * Connects over TCP to a listener on the local machine at the given port and sends one Protocol
 * Buffers ShutdownRequest message. It returns 0 on success. Any failure, such as nothing listening
 * on the port, is written to a console through StartupParser and returns -2, and the console is
 * released in every case.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Google.ProtocolBuffers;
using SolsaVels.Profiler.Appender.Messages;

namespace SolsaVels.Profiler.Client.Startup
{
    public class ShutdownCommand : IStartupCommand
    {
        private readonly int port;

        public ShutdownCommand(int port)
        {
            this.port = port;
        }

        #region IStartupCommand Members

        public int Execute()
        {

            try
            {
                using (var client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, port);
                    using (var networkStream = client.GetStream())
                    {
                        var messageStreamWriter = new MessageStreamWriter<MessageWrapper>(networkStream);

                        // Each request carries a fresh GUID as its MessageId, so no two shutdown
                        // messages share an id.
                        messageStreamWriter.Write(new MessageWrapper.Builder
                        {
                            MessageId = Guid.NewGuid().ToString(),
                            Type = MessageWrapper.Types.MessageType.ShutdownRequest,
                        }.Build());

                        // The writer's buffer is flushed into the network stream, and then the
                        // stream itself, so the whole message is sent before the using blocks
                        // close the connection.
                        messageStreamWriter.Flush();
                        networkStream.Flush();
                    }
                }
                return 0;
            }
            catch (Exception e)
            {
                StartupParser.WriteLineToConsole("Could not shut down profiling!");
                StartupParser.WriteLineToConsole("The profiler is probably not running in command line mode or was shutdown");
                StartupParser.WriteLineToConsole(e.ToString());
                return -2;
            }
            finally
            {
                StartupParser.FreeConsoleIfNeeded();
            }
        }

        #endregion
    }
}

/*
 * Runs the server as a child process and types five lines into its input, then checks that it
 * re-prompts until it gets a valid address before waiting for connections. It then connects on
 * port 5000 and checks that the server closes one client after reading to end of stream, survives
 * a reset client, and still serves the next one.
 */
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace ServerApplicationLab4.Tests {

    public class ServerTcpTest {

        [Fact(Timeout = 60000)]
        public async Task AsksUntilValidAddressThenReadsAndClosesEachClient() {
            var start = new ProcessStartInfo("dotnet", "ServerApplicationLab4.dll") {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using Process server = Process.Start(start);
            try
            {
                // The empty line and the three malformed addresses are rejected; with the valid
                // one, that gives the five prompts checked below.
                server.StandardInput.Write("\n1.2.3\na.b.c.d\n256.0.0.1\n127.0.0.1\n");
                server.StandardInput.Flush();

                int prompts = 0;
                string line;
                // The loop stops at the first line that is not the prompt, which must be the
                // waiting message.
                while ((line = await server.StandardOutput.ReadLineAsync()) == "Please enter the server interface IP Address : ")
                {
                    prompts++;
                }
                Assert.Equal(5, prompts);
                Assert.Equal("Waiting for a connection...", line);

                using TcpClient client = new TcpClient("127.0.0.1", 5000);
                NetworkStream stream = client.GetStream();
                stream.Write(Encoding.ASCII.GetBytes("/tmp/input.txt"));
                client.Client.Shutdown(SocketShutdown.Send);
                // A read of zero bytes means the server closed its side of the connection.
                Assert.Equal(0, await stream.ReadAsync(new byte[16]));

                // A client that resets its connection must not stop the server.
                using TcpClient reset = new TcpClient("127.0.0.1", 5000);
                // A zero linger timeout makes the close send a reset instead of a normal close.
                reset.Client.Close(0);
                // The pause gives the server time to handle the reset before the next client
                // connects.
                await Task.Delay(500);
                using TcpClient next = new TcpClient("127.0.0.1", 5000);
                stream = next.GetStream();
                next.Client.Shutdown(SocketShutdown.Send);
                Assert.Equal(0, await stream.ReadAsync(new byte[16]));
            }
            finally
            {
                // Killing the server here stops it even when an assertion above fails.
                server.Kill();
            }
        }

    }
}

/*
 * Runs a TCP server that asks on the console for an IPv4 address, listens on port 5000 at that
 * address, and reads each client's bytes as ASCII text until that client closes the connection.
 * Main keeps prompting until checkIfIpValidFormat returns false, which means the input passed.
 * Clients are served one at a time in an endless loop. A read error ends only that client's turn,
 * while any other exception stops the listener in finally.
 */
using System;
using System.Net.Sockets;
using System.Text;

namespace ServerApplicationLab4 {

    class ServerTcp {

        static void Main(string[] args) {

            TcpListener tcpListener = null;

            try
            {
                int port = 5000;
                string IpAddress;
                do
                {
                    Console.WriteLine("Please enter the server interface IP Address : ");
                    IpAddress = Console.ReadLine();
                } while (checkIfIpValidFormat (IpAddress));

                tcpListener = new TcpListener(System.Net.IPAddress.Parse(IpAddress), port);
                tcpListener.Start();

                // One 256-byte buffer is reused across reads and clients; only the count returned
                // by Read is decoded, so bytes left from earlier reads are ignored.
                Byte[] bytes = new Byte[256];


                Console.WriteLine("Waiting for a connection...");
                while (true) {

                        StringBuilder stringBuilder = new StringBuilder();
                        TcpClient client = tcpListener.AcceptTcpClient();
                        NetworkStream stream = client.GetStream();
                        int numberOfBytesReceivedFromClient;
                        try
                        {
                        // Read returns 0 when the client closes its side, so the text is complete
                        // only then.
                        while ((numberOfBytesReceivedFromClient = stream.Read(bytes, 0,
                            bytes.Length)) != 0)
                        {
                            string data =
                                    System.Text.Encoding.ASCII.GetString(bytes, 0,
                                    numberOfBytesReceivedFromClient);
                            stringBuilder.Append(data);
                        }
                        } catch (System.IO.IOException e) {

                            Console.WriteLine(e.StackTrace);

                        }

                        string inputPath = stringBuilder.ToString();
                        // Reached after the read loop or its catch, so a failed read still
                        // releases the connection.
                        client.Close();

                    }



            } catch (Exception e) {

                Console.WriteLine(e.StackTrace);

            } finally {

                // Null when the error came before the listener was created, such as from Parse.
                if (tcpListener != null)
                {
                    tcpListener.Stop();
                }

            }

        }

        /// <summary>
        /// Returns true for invalid input: null or blank, not exactly four dot-separated parts (so
        /// "1.2.3" fails), or any part that is not an integer from 0 to 255.
        /// </summary>
        private static bool checkIfIpValidFormat(string ipAddress) {
            bool isInvalid = true;
            if (string.IsNullOrWhiteSpace(ipAddress))
            {
                return isInvalid;
            }
            string[] parts = ipAddress.Split('.');
            if(parts.Length != 4)
            {
                return isInvalid;
            }
            foreach (string val in parts)
            {
                int octet;
                if (!int.TryParse(val, out octet))
                {
                    return isInvalid;
                }
                if(octet > 255 || octet < 0)
                {
                     return isInvalid;
                }
            }
            isInvalid = false;
            return isInvalid;
        }

    }
}

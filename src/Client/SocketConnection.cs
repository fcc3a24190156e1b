/*
 * Sends newline-terminated ASCII commands over TCP and reads back one newline-terminated reply.
 * Open must be called first; it connects and, given a server certificate name, wraps the network
 * stream in TLS, which SendCommand and Dispose then use instead of the raw stream.
 */
namespace Garsabex.Platform.Implementations.SymitarConnect.Client {
    using System;
    using System.Net.Security;
    using System.Net.Sockets;
    using System.Security.Authentication;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;

    public class SocketConnection : ISocketConnection {
        /// <summary>
        /// Static: the latest Open call sets it for every instance.
        /// </summary>
        private static bool ForceAccept;
        private static string eot = "\n";
        private TcpClient client;
        private bool disposed;
        private SslStream stream;

        public bool Open(string NameOrIP, int Port, string ServerCertificateName, int forceAccept) {
            // Only 1 lets ValidateServerCertificate accept certificates with policy errors.
            ForceAccept = forceAccept == 1;
            client = new TcpClient(NameOrIP, Port);

            // A blank certificate name leaves stream null, so traffic stays plain TCP.
            if (!string.IsNullOrWhiteSpace(ServerCertificateName)) {
                stream = new SslStream(client.GetStream(), false, ValidateServerCertificate, null);
            }

            try {
                if (stream != null) {
                    stream.AuthenticateAsClient(ServerCertificateName);
                }
            } catch (AuthenticationException) {
                // A failed TLS handshake closes the connection and returns false; other
                // exceptions, such as connection failures, propagate.
                client.Close();
                return false;
            }


            return true;
        }

        public string SendCommand(string command) {
            // Adds the terminator only if missing, so callers may pass either form.
            if (!command.EndsWith(eot))
                command += eot;

            var buffer = Encoding.ASCII.GetBytes(command);

            if (stream != null) {
                stream.Write(buffer);
                stream.Flush();
            } else {
                var networkStream = client.GetStream();
                networkStream.Write(buffer, 0, buffer.Length);
                networkStream.Flush();
            }

            var bytes = new byte[2048];
            var sb = new StringBuilder(string.Empty);
            var i = -1;

            // Reads 2048-byte chunks until the text holds the terminator or Read returns 0 at end
            // of stream.
            do {
                if (stream != null) {
                    i = stream.Read(bytes, 0, bytes.Length);
                } else {
                    i = client.GetStream().Read(bytes, 0, bytes.Length);
                }

                sb.Append(Encoding.ASCII.GetChars(bytes, 0, i));
            } while (sb.ToString().IndexOf(eot) == -1 && i != 0);

            // Strips every newline, so "OK\n" returns "OK".
            return sb.ToString().Replace(eot, "");
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing) {
            // Repeated Dispose calls do nothing.
            if (!disposed) {
                if (disposing) {
                    if (this.stream != null) {
                        this.stream.Close();
                    } else {
                        client.GetStream().Close();
                    }

                    client.Close();
                }

                disposed = true;
            }
        }

        public static bool ValidateServerCertificate(
              object sender,
              X509Certificate certificate,
              X509Chain chain,
              SslPolicyErrors sslPolicyErrors) {
            // Accepts when there are no policy errors, or whenever ForceAccept is set.
            if (sslPolicyErrors == SslPolicyErrors.None)
                return true;
            else if (ForceAccept)
                return true;
            else
                return false;
        }
    }
}

/*
 * Contract for opening a socket connection, optionally with TLS, and exchanging text commands.
 */
namespace Garsabex.Platform.Implementations.SymitarConnect.Client {
    using System;

    public interface ISocketConnection : IDisposable {
        bool Open(string NameOrIP , int Port , string ServerCertificateName, int forceAccept);
        string SendCommand(string command);
    }
}

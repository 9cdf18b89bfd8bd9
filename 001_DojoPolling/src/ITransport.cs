/*
 * Contract for a message connection: open it with a URL and cookies, send raw string data, test,
 * close or abort it, and receive incoming messages, disruptions and parse failures through events.
 * LastMessage and HasReceivedMessage tell when traffic last arrived.
 */
using DojoPolling.Models.Messages;
using System;
using System.Collections.Generic;
using System.Net;

namespace DojoPolling
{
    interface ITransport
    {
        bool IsConnected { get; }
        DateTime LastMessage { get; }
        bool HasReceivedMessage { get; }

        event Atmosphere.ReceivedMessageEventHandler ReceivedMessage;
        event Atmosphere.ConnectionDisruptionEventHandler ConnectionDisruption;
        event Atmosphere.ParsingErrorEventHandler ParsingError;

        string Name { get; }

        bool OpenConnection(Uri url, List<Cookie> cookies);
        void CloseConnection();
        bool TestConnection();
        void SendMessage(string data);
        void Dispose();
        void Abort();
    }
}

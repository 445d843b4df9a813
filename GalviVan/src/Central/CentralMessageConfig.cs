/*
 * Subscribes the command web client to the message stream, so commands published there are
 * consumed and posted to the server.
 */
using System;
using System.Net.Http;
using System.Reactive.Subjects;
using Yummy.Central;
using Yummy.Logging;
using Yummy.Serialisation;
using Yummy.Types;

namespace GalviVan.Central {
    public class CentralMessageConfig {
        public CentralMessageConfig() { }

        public static void RegisterConsumers(IMessageStream m, CommandWebClient commandClient) {
            m.Subscribe(commandClient);
        }
    }
}

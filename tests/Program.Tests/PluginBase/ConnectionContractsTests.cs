using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MelnoTec.DMS.ClientPlugin.API;
using Xunit;

namespace Program.Tests.PluginBase
{
    /// <summary>
    /// The plug-in API's service contracts (020) as the service framework reads them when a host
    /// or channel is built for them. The test project does not reference System.ServiceModel, so
    /// ContractDescription is reached by name.
    /// </summary>
    public class ConnectionContractsTests
    {
        private static dynamic Contract(Type contract) =>
            Assembly.Load("System.ServiceModel, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089")
                .GetType("System.ServiceModel.Description.ContractDescription")
                .GetMethod("GetContract", new[] { typeof(Type) })
                .Invoke(null, new object[] { contract });

        /// <summary>A message of an operation as its contract type and its header names, e.g. "CallbackResult: SerializedResult".</summary>
        private static string Message(dynamic message)
        {
            var headers = new List<string>();
            foreach (dynamic header in message.Headers)
                headers.Add((string)header.Name);
            return ((Type)message.MessageType)?.Name + ": " + string.Join(", ", headers.OrderBy(h => h));
        }

        [Fact]
        public void TheCallbackRequestTravelsInHeadersLikeItsReply()
        {
            dynamic callback = Contract(typeof(IConnectionCallbackHandler)).Operations[0];

            Assert.Equal("CallbackRequest: ConnectionAPI, SerializedContent, Type", Message(callback.Messages[0]));
            Assert.Equal("CallbackResult: SerializedResult", Message(callback.Messages[1]));
        }
    }
}

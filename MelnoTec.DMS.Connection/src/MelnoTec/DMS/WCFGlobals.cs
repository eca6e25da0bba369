/*
 * Applies one set of size, timeout and XML reader limits to WCF bindings. Overloads cover a
 * NetTcpBinding, an HTTP binding, and a custom binding given as its encoder and HTTP transport
 * elements. streamIO selects streamed transfer with no received-size cap and one-hour send and
 * receive timeouts; otherwise messages are buffered and capped at MaxMessageSize.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace MelnoTec.DMS
{
    internal class WCFGlobals
    {
        /// <summary>
        /// One hour, used as the send and receive timeout for streamed transfers.
        /// </summary>
        public readonly static TimeSpan StreamTimeout = new TimeSpan(1, 0, 0);
        public const int MaxHttpBlockSize = 4 * 1024 * 1024;  /* 4 MB */
        public const int MinHttpBlockSize = 128 * 1024;       /* 128 KB */

        /// <summary>
        /// The buffered message limit, which is also set as MaxBufferSize in each overload.
        /// </summary>
        public const int MaxMessageSize = 0xffffff;

        public static void SetupBindingLimits(NetTcpBinding binding, bool streamIO)
        {
            binding.MaxBufferPoolSize = 0xffffff;
            binding.MaxBufferSize = MaxMessageSize;

            // In buffered mode, WCF requires MaxReceivedMessageSize to equal MaxBufferSize, which
            // the else branch keeps by using the same value.
            if (streamIO)
            {
                binding.MaxReceivedMessageSize = long.MaxValue;
                binding.SendTimeout = StreamTimeout;
                binding.ReceiveTimeout = StreamTimeout;
                binding.TransferMode = TransferMode.Streamed;
            }
            else
                binding.MaxReceivedMessageSize = 0xffffff;

            // Reader quotas cap XML nesting depth at 32 and each array or string at
            // MaxHttpBlockSize, 4 MB.
            binding.ReaderQuotas.MaxDepth = 32;
            binding.ReaderQuotas.MaxArrayLength = MaxHttpBlockSize;
            binding.ReaderQuotas.MaxStringContentLength = MaxHttpBlockSize;

            binding.Namespace = "http://schemas.melnotec.com/MelveVo/";
        }

        public static void SetupBindingLimits(HttpBindingBase binding, bool streamIO)
        {
            binding.MaxBufferPoolSize = 0xffffff;
            binding.MaxBufferSize = MaxMessageSize;

            if (streamIO)
            {
                binding.MaxReceivedMessageSize = Int64.MaxValue;
                binding.SendTimeout = StreamTimeout;
                binding.ReceiveTimeout = StreamTimeout;
                binding.TransferMode = TransferMode.Streamed;
            }
            else
                binding.MaxReceivedMessageSize = 0xffffff;

            binding.ReaderQuotas.MaxDepth = 32;
            binding.ReaderQuotas.MaxArrayLength = MaxHttpBlockSize;
            binding.ReaderQuotas.MaxStringContentLength = MaxHttpBlockSize;

            binding.Namespace = "http://schemas.melnotec.com/MelveVo/";
        }

        public static void SetupBindingLimits(Binding binding, MessageEncodingBindingElement encoder, HttpTransportBindingElement transport, bool streamIO)
        {
            transport.MaxBufferPoolSize = 0xffffff;
            transport.MaxBufferSize = MaxMessageSize;

            if (streamIO)
            {
                transport.MaxReceivedMessageSize = Int64.MaxValue;
                binding.SendTimeout = StreamTimeout;
                binding.ReceiveTimeout = StreamTimeout;
                transport.TransferMode = TransferMode.Streamed;
            }
            else
                transport.MaxReceivedMessageSize = 0xffffff;

            // Only text and MTOM encoders get reader quotas here; any other encoder is left
            // unchanged.
            if (encoder is TextMessageEncodingBindingElement)
            {
                TextMessageEncodingBindingElement w = encoder as TextMessageEncodingBindingElement;

                w.ReaderQuotas.MaxDepth = 32;
                w.ReaderQuotas.MaxArrayLength = MaxHttpBlockSize;
                w.ReaderQuotas.MaxStringContentLength = MaxHttpBlockSize;
            }
            else if (encoder is MtomMessageEncodingBindingElement)
            {
                (encoder as MtomMessageEncodingBindingElement).MaxBufferSize = MaxMessageSize;

                // The MTOM encoder also gets the buffered size limit on the encoder itself.
                MtomMessageEncodingBindingElement w = encoder as MtomMessageEncodingBindingElement;

                w.ReaderQuotas.MaxDepth = 32;
                w.ReaderQuotas.MaxArrayLength = MaxHttpBlockSize;
                w.ReaderQuotas.MaxStringContentLength = MaxHttpBlockSize;
            }

            binding.Namespace = "http://schemas.melnotec.com/MelveVo/";
        }
    }
}

/*
 * Voxel image layers move between processes over a local named pipe. VoxelImageRemoteData is the
 * serializable snapshot: FromImage fills it from a VoxelImage, and ApplyTo resizes a VoxelImage
 * and copies channel arrays back in. MonolithStreamer keeps one static proxy and its channel. Each
 * transfer first calls StartFactory, which reuses an open channel or builds one, and the Faulted
 * handler clears both statics so the next call rebuilds the connection.
 */
using System;
using System.ServiceModel;
using System.Linq;
using MonolithLib;
using System.IO;
using System.ServiceModel.Channels;
using System.Runtime.Serialization;

namespace MonolithWCF
{ 
    [DataContract]
    public class VoxelImageRemoteData
    {
        /// <summary>
        /// The default targets the "Stream" layer, and FromImage overwrites it with the caller's
        /// target name.
        /// </summary>
        [DataMember]
        public string TargetLayerName = "Stream"; // which layer to load from
        
        [DataMember] public int Rx = 2; // layout
        [DataMember] public int Ry = 2;
        [DataMember] public int Rz = 2;

        [DataMember] public double X0; // layout
        [DataMember] public double Y0;
        [DataMember] public double Z0;
        [DataMember] public double X1;
        [DataMember] public double Y1;
        [DataMember] public double Z1;

        /// <summary>
        /// These two arrays run in parallel: ChannelNames[i] names the channel whose values are in
        /// ChannelData[i]. They are private, but DataMember still serializes them.
        /// </summary>
        [DataMember] string[] ChannelNames = { VoxelImageLayout.SHAPECHANNEL };
        [DataMember] double[][] ChannelData = { new double[] { 0.5, 0.5, 0.5, 0.5 } };  // uninitialized voxel image layer

        /// <summary>
        /// Channel arrays are reused when their length already equals v.ChannelCount and are
        /// reallocated otherwise. A three-channel image replacing the one-channel default therefore
        /// gets two new length-3 arrays before the loop fills them.
        /// </summary>
        public void FromImage(string target, VoxelImage v)
        {
            TargetLayerName = target;

            Rx = v.Rx;
            Ry = v.Ry;
            Rz = v.Rz;

            X0 = v.X0;
            Y0 = v.Y0;
            Z0 = v.Z0;
            X1 = v.X1;
            Y1 = v.Y1;
            Z1 = v.Z1;

            if (ChannelNames.Length != v.ChannelCount)
                ChannelNames = new string[v.ChannelCount];
            if (ChannelData.Length != v.ChannelCount)
                ChannelData = new double[v.ChannelCount][];
            for (int i = 0; i < v.ChannelCount; ++i)
            {
                ChannelNames[i] = v.Channels[i].ChannelType;
                ChannelData[i] = v.Channels[i].Data;
            }
        }

        /// <summary>
        /// Dimensions and bounds are set first, so CopyFrom receives data shaped for the new Rx, Ry
        /// and Rz. Names that GetChannel cannot find in v are skipped, and their data is dropped.
        /// </summary>
        public void ApplyTo(VoxelImage v)
        {
            v.SetDimensions(Rx, Ry, Rz,
                X0, Y0, Z0, X1, Y1, Z1);

            for (int i = 0; i < ChannelNames.Length; ++i)
            {
                var channel = v.GetChannel(ChannelNames[i]);
                if (channel != null)
                    channel.CopyFrom(ChannelData[i], Rx, Ry, Rz);
            }
        }
    }

    // Note: the service implementation should have a class that derives from IDL and actually implements these functions
    // otherwise we'll get VoxelImageRemoteData cast errors
    // see this:  http://stackoverflow.com/questions/9743743/serializing-a-c-sharp-object-using-datacontract-when-using-a-wcf-interface
    public class MonolithStreamer
    {
        public const int PORT = 23432;
        public static IMonolithWCF pipeProxy;
        /// <summary>
        /// This is the same object as pipeProxy, cast so its State can be read and its Faulted
        /// event subscribed.
        /// </summary>
        public static ICommunicationObject channel;  // to allow servicemodel casting for Faulted events

        public static bool StartFactory()
        {
            if (pipeProxy != null && channel.State == CommunicationState.Opened)
                return true;  // already open

            // A new factory is built only when no channel exists or the last one faulted. In any
            // other state, such as one still opening or closing, the call returns false without
            // retrying.
            if (channel == null || channel.State == CommunicationState.Faulted) // try again
            {
                Console.WriteLine("creating factory");

                NetNamedPipeBinding pipeBinding = new NetNamedPipeBinding();
                // Voxel layers can be large, so both limits are raised to int.MaxValue and the
                // reader quotas to their largest; the defaults would reject big messages.
                pipeBinding.MaxReceivedMessageSize = int.MaxValue;
                pipeBinding.MaxBufferSize = int.MaxValue;
                pipeBinding.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                ChannelFactory<IMonolithWCF> pipeFactory = new ChannelFactory<IMonolithWCF>(pipeBinding,
                    new EndpointAddress("net.pipe://localhost/PipeGetData"));
                pipeProxy = pipeFactory.CreateChannel();
                channel = (ICommunicationObject)pipeProxy;
                channel.Faulted += pipeProxy_Faulted; // handle this to recreate if we need to

                try
                {
                    // EndpointNotFoundException means nothing is listening on the pipe. Both
                    // statics are cleared so the next call starts over. Other exceptions from Open
                    // reach the caller.
                    channel.Open();
                }
                catch (EndpointNotFoundException)
                {
                    pipeProxy = null;
                    channel = null;
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// The statics are cleared after Abort so StartFactory's null check creates a fresh proxy.
        /// Any exceptions from Abort or Close are only printed.
        /// </summary>
        private static void pipeProxy_Faulted(object sender, EventArgs e)
        {
            Console.WriteLine("proxy faulted");
            if (channel != null)
            {
                Console.WriteLine("aborting channel");
                try
                {
                    channel.Abort();
                    channel.Close();
                }
                catch (Exception ex)
                { 
                    Console.WriteLine(ex.Message);
                }
            }
            pipeProxy = null;
            channel = null;
        }

        /// <summary>
        /// Failures to connect or send are printed or silently ignored, so the caller gets no
        /// signal that the image never arrived.
        /// </summary>
        public static void TransferVoxelImage(string target, VoxelImage v)
        {
            if (!StartFactory())
                return;

            try
            {
                VoxelImageRemoteData img = new VoxelImageRemoteData();
                img.FromImage(target, v);
                pipeProxy.TransferVoxelImage(img);
            }
            catch (Exception ex)
            {
                Console.WriteLine("WRITE EXCEPTION");
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Null is returned both when no connection could be made and when the call throws, so
        /// callers must check before using the result.
        /// </summary>
        public static VoxelImageRemoteData GetVoxelData(string name)
        {
            if (!StartFactory())
                return null;

            try
            {
                VoxelImageRemoteData ret = pipeProxy.GetVoxelData(name);
                return ret;
            }
            catch (Exception ex)
            {
                Console.WriteLine("WRITE EXCEPTION");
                Console.WriteLine(ex.Message);
            }

            return null;
        }
    }

    /// <summary>
    /// The service process must host an implementation of this contract at the pipe address used in
    /// StartFactory.
    /// </summary>
    [ServiceContract]
    public interface IMonolithWCF
    {
        [OperationContract]
        void TransferVoxelImage(VoxelImageRemoteData v);

        [OperationContract]
        VoxelImageRemoteData GetVoxelData(string name);
    }
}

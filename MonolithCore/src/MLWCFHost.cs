/*
 * Exposes the voxel root over a local named pipe through WCF. Start stores the root in a static
 * field because ServiceHost creates the service instances itself; each instance then forwards
 * voxel queries and pushes to that shared root.
 */
using System.ServiceModel;
using MonolithWCF;
using Microsoft;
using CGeometrica;
using System;
using MonolithLib;

namespace MonolithCore
{
  public class MLWCFHost : IMonolithWCF
  {
    public static MLRoot VoxelData;

    private static ServiceHost Host;
    public static void Start(MLRoot _voxeldata)
    {
      VoxelData = _voxeldata;

      try
      {
        Host = new ServiceHost(typeof(MLWCFHost), new Uri[] { new Uri("net.pipe://localhost") });
        NetNamedPipeBinding binding = new NetNamedPipeBinding();
        //Try to remove potential limitations on API functionality. 

        binding.MaxReceivedMessageSize = 2147483647;
        binding.MaxBufferSize = int.MaxValue;
        binding.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;

        Host.AddServiceEndpoint(typeof(IMonolithWCF), binding, "PipeGetData");
        Host.Open();
      }
      catch (Exception ex)
      {
        Console.WriteLine(ex.Message);
      }
    }

    public static void Stop()
    {
      if (Host == null)
        return;
      // A host that is not open, for example after a failed Open, is aborted rather than closed.
      if (Host.State == CommunicationState.Opened)
        Host.Close();
      else
        Host.Abort();
    }

    public VoxelImageRemoteData GetVoxelData(string name)
    {
      // Returns null until Start has supplied a root.
      if (VoxelData != null)
        return VoxelData.GetVoxelData( name );

      return null;
    }

    public void TransferVoxelImage(VoxelImageRemoteData v)
    {
      if (VoxelData != null)
        VoxelData.StreamData(v);
    }
  }
}

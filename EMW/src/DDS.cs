/*
 * Static factory returning DDS nodes built as EMWFastDDS.Node behind IDDSNode, plus default writer
 * and reader QoS settings from EQosSettings.
 */
using System;
using System.Transactions;

using EMWCore.Models;
using EMWCore.Interfaces;

namespace EMW
{
  public static class DDS
  {
    public static IDDSNode CreateNode(uint domainId, String nodeName)
    {
      return new EMWFastDDS.Node(domainId, nodeName);
    }

    /// <summary>
    /// Omits the node name and leaves naming to the one-argument Node constructor.
    /// </summary>
    public static IDDSNode CreateNode(uint domainId)
    {
      return new EMWFastDDS.Node(domainId);
    }

    public static EQosSettings DataWriterQosDefault()
    {
      return EQosSettings.DataWriterQos();
    }
    public static EQosSettings DataReaderQosDefault()
    {
      return EQosSettings.DataReaderQos();
    }
  }

}

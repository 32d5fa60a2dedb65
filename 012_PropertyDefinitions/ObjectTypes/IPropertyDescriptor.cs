/*
 * Defines the contract a product descriptor fulfils: its type and revision enums with their
 * defaults, naming and order-code text, version lookups keyed by a revision value, and an instance
 * count. The broker interface hands out one such descriptor.
 */
using System;

namespace DRAVEVIO.PCM.COUGAR.ObjectTypes
{
    public interface IPropertyDescriptor
    {
        Type GetTypeEnum();
        Type GetRevisionEnum();

        object GetDefaultType();
        object GetDefaultRevision();

        bool IsAnsi();

        string IedTypeName { get; }
        string DefaultOrderCode { get; }
        string CurrentVersion { get; }

        string GetDataVersion(string version);
        /// <summary>
        /// Each of these lookups takes a revision value as object, so callers can pass the enum
        /// value or anything whose text the implementation can map back to it.
        /// </summary>
        string GetIedVersion(object iedRevision);
        string GetConnPackVersion(object iedRevision);
        string GetOrderCodeVersion(object iedRevision);

        string[] ProductTypes { get; }
        int Iec101_104InstanceCount { get; }
               
    }

    public interface IPropertyDescriptorBroker
    {
        IPropertyDescriptor GetDescriptor();
    }
}

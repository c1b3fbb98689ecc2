/*
 * Binds a terminal to one low-level communication provider. The field holds the live binding and
 * CommunicationProviderId holds the name that is saved. SetCommunicationProvider updates both and
 * tells listeners that IsOnline may have changed.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using Cyvira.Devices.CommunicationProviders;

namespace FlowVision.Infrastructure.Interface.ViewItems
{
    /// <summary>
    /// A port the program talks through. Only the provider's id is kept across runs; the provider
    /// itself is bound again when the port is opened.
    /// </summary>
    [DataContract]
    public class Terminal : INotifyPropertyChanged
    {
        /// <summary>
        /// This field is not a data member. Data contract deserialization runs no constructor, so a
        /// loaded terminal has this field null and stays offline until SetCommunicationProvider
        /// binds it.
        /// </summary>
        private ILowLevelDeviceCommunicationProvider communicationProvider;

        public Terminal(ILowLevelDeviceCommunicationProvider provider)
        {
            SetCommunicationProvider(provider);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [DataMember]
        public string CommunicationProviderId { get; private set; }

        public string Name => CommunicationProviderId;

        public string WorkItemIdentifier => "Terminal-" + CommunicationProviderId;

        public ILowLevelDeviceCommunicationProvider CommunicationProvider => communicationProvider;

        public bool IsOnline => communicationProvider != null;

        public void SetCommunicationProvider(ILowLevelDeviceCommunicationProvider provider)
        {
            communicationProvider = provider;
            // A null provider leaves the id as it was, so a closed terminal still shows and saves
            // its port's name.
            if (provider != null)
                CommunicationProviderId = provider.Id;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOnline)));
        }

        /// <summary>
        /// An unbound terminal on COM3 shows as "COM3 (closed)".
        /// </summary>
        public override string ToString() => Name + (IsOnline ? "" : " (closed)");
    }
}

// Stands in for the ImaginationOverflow Universal Deep Linking plug-in: the host activates links.
namespace ImaginationOverflow.UniversalDeepLinking
{
    public class LinkActivation
    {
        public LinkActivation(string uri)
        {
            Uri = uri;
        }

        public string Uri { get; }
    }

    public delegate void LinkActivationHandler(LinkActivation linkActivation);

    public class DeepLinkManager
    {
        private LinkActivationHandler linkActivated;
        private LinkActivation pending;

        public static DeepLinkManager Instance { get; } = new DeepLinkManager();

        private DeepLinkManager()
        {
            UnityEngine.Engine.Resetting += () =>
            {
                linkActivated = null;
                pending = null;
            };
        }

        /// <summary>A link that arrives before anyone listens (the app started by it) reaches the first listener.</summary>
        public event LinkActivationHandler LinkActivated
        {
            add
            {
                linkActivated += value;
                if (pending == null) return;
                var link = pending;
                pending = null;
                value(link);
            }
            remove => linkActivated -= value;
        }

        /// <summary>Host hook: the device opened the app with this link.</summary>
        public void Activate(string uri)
        {
            var link = new LinkActivation(uri);
            if (linkActivated == null) pending = link;
            else linkActivated(link);
        }
    }
}

// Stand-in for the licensing entry points of the .NET licence client
// (FlxDotNetClient): LicensingFactory, ILicensing and its licence manager with the trusted storage,
// trial and served-buffer licence sources. Only what a licence server has granted can be acquired;
// the stand-in licence server (Comm.cs) grants nothing, so every source stays empty.
using System;
using System.Collections.Generic;
using System.IO;

namespace FlxDotNetClient
{
    public interface ILicense
    {
        string Name { get; }

        string Version { get; }

        void ReturnLicense();
    }

    public interface ILicenseManager
    {
        string HostType { get; set; }

        string HostName { get; set; }

        ICapabilityRequestOptions CreateCapabilityRequestOptions();

        ICapabilityRequestData CreateCapabilityRequest(ICapabilityRequestOptions options);

        ICapabilityResponse AddTrustedStorageLicenseSource(byte[] response);

        bool ServedBufferLicenseSourceExists(byte[] response, ref bool staleData);

        ICapabilityResponse AddServedBufferLicenseSource(byte[] response);

        void AddTrialLicenseSource(string trialFile);

        bool TrialIsLoaded(string trialFile, out DateTime expiration);

        IFeatureCollection GetFeatureCollection(LicenseSourceOption source);

        IFeatureCollection GetFeatureCollection(string serverId);

        ILicense Acquire(string feature, string version);
    }

    public interface ILicensing : IDisposable
    {
        ILicenseManager LicenseManager { get; }
    }

    public static class LicensingFactory
    {
        /// <summary>
        /// Opens the trusted storage named by <paramref name="storageId"/> under
        /// <paramref name="storagePath"/>, for the publisher given by <paramref name="identity"/>.
        /// </summary>
        public static ILicensing GetLicensing(byte[] identity, string storagePath, string storageId)
        {
            // Any non-empty identity is accepted here; the real client also checks the content of
            // the identity data, not just that some is present.
            if (identity == null || identity.Length == 0)
            {
                throw new PublicLicensingException(ErrorCode.IdentityErrInvalid, "Invalid client identity data.");
            }

            return new Licensing(new LicenseManager(storagePath, storageId));
        }
    }

    internal class Licensing : ILicensing
    {
        private LicenseManager manager;

        internal Licensing(LicenseManager manager)
        {
            this.manager = manager;
        }

        public ILicenseManager LicenseManager
        {
            get
            {
                if (this.manager == null)
                {
                    throw new ObjectDisposedException("ILicensing");
                }

                return this.manager;
            }
        }

        public void Dispose()
        {
            this.manager = null;
        }
    }

    internal class LicenseManager : ILicenseManager
    {
        private readonly string storagePath;
        private readonly string storageId;
        private readonly List<IFeature> trustedStorage = new List<IFeature>();
        private readonly Dictionary<string, List<IFeature>> servedBuffers = new Dictionary<string, List<IFeature>>();
        private readonly HashSet<string> loadedResponses = new HashSet<string>();

        internal LicenseManager(string storagePath, string storageId)
        {
            this.storagePath = storagePath;
            this.storageId = storageId;
        }

        public string HostType { get; set; }

        public string HostName { get; set; }

        public ICapabilityRequestOptions CreateCapabilityRequestOptions()
        {
            return new CapabilityRequestOptions();
        }

        public ICapabilityRequestData CreateCapabilityRequest(ICapabilityRequestOptions options)
        {
            return new CapabilityRequestData((CapabilityRequestOptions)options, this.HostType, this.HostName, this.storageId);
        }

        public ICapabilityResponse AddTrustedStorageLicenseSource(byte[] response)
        {
            CapabilityResponse parsed = CapabilityResponse.Parse(response);
            this.loadedResponses.Add(parsed.Id);
            this.trustedStorage.AddRange(parsed.FeatureCollection);
            return parsed;
        }

        public bool ServedBufferLicenseSourceExists(byte[] response, ref bool staleData)
        {
            CapabilityResponse parsed = CapabilityResponse.Parse(response);
            bool exists = this.servedBuffers.ContainsKey(parsed.ServerId);
            staleData = exists && this.loadedResponses.Contains(parsed.Id);
            return exists;
        }

        public ICapabilityResponse AddServedBufferLicenseSource(byte[] response)
        {
            CapabilityResponse parsed = CapabilityResponse.Parse(response);
            if (!parsed.IsServedBuffer)
            {
                throw new FlxException(ErrorCode.CapErrInvalidResponse, "The capability response is not a served buffer response.");
            }

            this.loadedResponses.Add(parsed.Id);
            this.servedBuffers[parsed.ServerId] = new List<IFeature>(parsed.FeatureCollection);
            return parsed;
        }

        /// <summary>
        /// A trial file must carry the publisher's signature; the stand-in holds no publisher key to
        /// check one, so no trial file is accepted.
        /// </summary>
        public void AddTrialLicenseSource(string trialFile)
        {
            if (string.IsNullOrEmpty(trialFile) || !File.Exists(trialFile))
            {
                throw new PublicLicensingException(ErrorCode.TrialerrFileNotFound, string.Format("Trial file '{0}' was not found.", trialFile));
            }

            throw new PublicLicensingException(ErrorCode.TrialerrInvalidFile, string.Format("Trial file '{0}' could not be verified.", trialFile));
        }

        public bool TrialIsLoaded(string trialFile, out DateTime expiration)
        {
            // Always false with DateTime.MinValue in this stub, since no trial file is ever
            // accepted; the real client reports a loaded trial and its expiry.
            expiration = DateTime.MinValue;
            return false;
        }

        public IFeatureCollection GetFeatureCollection(LicenseSourceOption source)
        {
            return new FeatureCollection(this.trustedStorage);
        }

        public IFeatureCollection GetFeatureCollection(string serverId)
        {
            List<IFeature> features;
            return new FeatureCollection(serverId != null && this.servedBuffers.TryGetValue(serverId, out features) ? features : new List<IFeature>());
        }

        public ILicense Acquire(string feature, string version)
        {
            throw new PublicLicensingException(ErrorCode.LicensingErrFeatureNotFound, string.Format("Feature '{0}' version '{1}' is not available from any licence source in '{2}'.", feature, version, this.storagePath));
        }
    }
}

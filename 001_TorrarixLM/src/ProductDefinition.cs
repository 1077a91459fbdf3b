/*
 * Holds the settings that describe one licensed product as a mutable set of fields, each read and
 * written through a property with no validation. Only IsServerDefinition is fixed by the
 * constructor and cannot be changed afterwards. Unset numbers start at -1 and unset strings start
 * empty rather than null. ProxyCredentials is the one reference that starts null.
 */
using System.Collections.Generic;
using System.Management;
using Torrarix.LM.Model;

namespace Torrarix.LM
{
	public class ProductDefinition
	{
		#region Declarations

		private bool mIsMachineBased;
		private ProxyInformation mProxyCredentials;
		/// <summary>
		/// The only constructor always overwrites this initial value.
		/// </summary>
		private bool mIsServerDefinition = true;
		private string mPublicKey = string.Empty;
		/// <summary>
		/// Here and in the three version fields, -1 means the number has not been assigned yet.
		/// </summary>
		private int mId = -1;
		private string mName = string.Empty;
		private int mMajorVersion = -1;
		private int mMinorVersion = -1;
		private int mBuildVersion = -1;
		private string mEncryptionKey = string.Empty;
		private string mGUID = string.Empty;
		private string mTrialLicenseKey = string.Empty;
		private string mLicenseFilePath = string.Empty;
		private string mHostId = string.Empty;
		/// <summary>
		/// Starts as an empty list, so items can be added without creating one first. The setter
		/// replaces it outright and accepts null.
		/// </summary>
		private List<string> mCheckoutFeaturesList = new List<string>();
        #endregion

		public ProductDefinition(bool isServerDefinition)
		{
			this.mIsServerDefinition = isServerDefinition;
		}

		public bool IsServerDefinition
		{
			get { return mIsServerDefinition; }
		}

		public string TrialLicenseKey
		{
			get { return mTrialLicenseKey; }
			set { mTrialLicenseKey = value; }
		}

		public string PublicKey
		{
			get { return mPublicKey; }
			set { mPublicKey = value; }
		}
		
		public int Id
		{
			get { return mId; }
			set { mId = value; }
		}
		
		public string Name
		{
			get { return mName; }
			set { mName = value; }
		}
		
		public int MajorVersion
		{
			get { return mMajorVersion; }
			set { mMajorVersion = value; }
		}
		
		public int MinorVersion
		{
			get { return mMinorVersion; }
			set { mMinorVersion = value; }
		}

		public string EncryptionKey
		{
			get { return mEncryptionKey; }
			set { mEncryptionKey = value; }
		}

		public string GUID
		{
			get { return mGUID; }
			set { mGUID = value; }
		}

		public int BuildVersion
		{
			get { return mBuildVersion; }
			set { mBuildVersion = value; }
		}

		public string LicenseFilePath
		{
			get { return mLicenseFilePath; }
			set { mLicenseFilePath = value; }
		}

		public string HostID
		{
			get { return mHostId; }
			set { mHostId = value; }
		}

		public bool IsMachineBased
		{
			get { return mIsMachineBased; }
			set { mIsMachineBased = value; }
		}

		public List<string> CheckoutFeaturesList
		{
			// Returns the stored list itself, so changes made by a caller alter this definition.
			get { return mCheckoutFeaturesList; }
			set { mCheckoutFeaturesList = value; }
		}

		public ProxyInformation ProxyCredentials
		{
			get { return mProxyCredentials; }
			set { mProxyCredentials = value; }
		}
		
	}
}

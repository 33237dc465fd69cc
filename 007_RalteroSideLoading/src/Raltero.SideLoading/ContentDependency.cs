/*
 * Holds one content item's metadata, validates it once at construction and, on each read, reports
 * whether the item applies right now. The constructor rejects a minimum version above the active
 * version. When no minimum is given, it uses the active version instead. IsActive and IsExpired
 * are recomputed from the UTC clock every time they are read, and required items are always active
 * and never expire. ToXml writes all twelve stored values into one asset node.
 */
using System;
using System.Collections.Generic;
using Raltero.Utils;
using Raltero.Utils.Xml;

namespace Raltero.SideLoading
{
	[Serializable]
	public class ContentDependency
	{
		public ContentDependency(string name, string description, string fileType, bool required, string contentPath, string targetPath, string md5Hash, ulong size,
		                         System.Version activeVersion, System.Version minimumVersion, DateTime startDate, DateTime endDate){
			Validation.CheckString(name, "name");
			Validation.CheckString(contentPath, "contentPath");
			Validation.CheckString(fileType, "fileType");
			Validation.CheckString(description, "description");
			Validation.CheckString(targetPath, "targetPath");
			Validation.CheckString(md5Hash, "md5Hash");
			Validation.CheckNotNull(activeVersion, "activeVersion");
			Validation.CheckDates(startDate, endDate, "startDate");
			
			this.Name = name;
			this.FileType = fileType;
			this.Description = description;
			this.IsRequired = required;
			this.TargetPath = targetPath;
			this.ContentPath = contentPath;
			this.MD5Hash = md5Hash;
			this.Size = size;
			this.StartDate = startDate;
			this.EndDate = endDate;
			
			this.ActiveVersion = activeVersion;
			// A null minimum skips this check. For example, an active version of 2.0 with a
			// minimum of 2.1 throws, while a minimum of 2.0 is accepted.
			if(minimumVersion != null && minimumVersion > activeVersion){
				throw new ArgumentException("minimumVersion must be <= activeVersion", "minimumVersion");
			}
			this.MinimumVersion = minimumVersion ?? activeVersion;
		}

		public string Name {get; private set;}
		
		public string ContentPath {get; private set;}
		
		private string FileType {set; get;}
		private string Description {set; get;}
		
		public string TargetPath {get; private set;}
		
		public string MD5Hash {get; private set;}
		
		public ulong Size {get; private set;}

		public Version ActiveVersion {get; private set;}
		public Version MinimumVersion {get; private set;}
		
		public bool IsRequired {get; private set;}
		public bool IsOptional {
			get {return !IsRequired;}
		}

		/// <summary>
		/// A new key is built on each read from the target path and active version, so two items
		/// sharing both get keys built from the same values.
		/// </summary>
		public DependencyKey DependencyKey {
			get {
				return new DependencyKey(TargetPath, ActiveVersion);
			}
		}
		
		public DateTime StartDate {get; private set;}
		public DateTime EndDate {get; private set;}
		
		public bool IsActive {
			get {
				// The window includes StartDate but excludes EndDate. At exactly EndDate, an
				// optional item is inactive and IsExpired becomes true.
				return IsRequired || (DateTime.UtcNow >= StartDate  && DateTime.UtcNow < EndDate);
			}
		}
		
		/// <summary>
		/// Writes this dependency as an 'asset' element, the form RalteroAsset.FromXml reads.
		/// </summary>
		public XmlNode ToXml(){
			XmlNode assetNode = new XmlNode("asset", new Dictionary<string, object> {
				{ "name", Name },
				{ "description", Description },
				{ "type", FileType },
				{ "required", IsRequired },
				{ "url", ContentPath },
				{ "targetName", TargetPath },
				{ "md5Hash", MD5Hash },
				{ "fileSize", Size },
				{ "activeVersion", ActiveVersion },
				{ "minVersion", MinimumVersion },
				{ "startDate", StartDate },
				{ "endDate", EndDate }
			});
			return assetNode;
		}
		
		public bool IsExpired {
			get {
				// An optional item read before its StartDate is neither active nor expired.
				return IsOptional && (DateTime.UtcNow >= EndDate);
			}
		}
	}
}

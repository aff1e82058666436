/*
 * Describes the update feed XML and decides which listed updates apply to the running products.
 * Setup stores the application name, feed URL and installed products in static fields, so it must
 * run before GetUpdates. GetUpdates downloads the feed, deserializes it, and keeps for each
 * product the first update in feed order that reaches the minimum priority and passes
 * DoesUpdateApply. CompareVersions compares versions numerically, part by part.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Serialization;

namespace Paratext
{
	[XmlRoot("UpdateInfo")]
	public class UpdateInfo
	{
		/// <summary>
		/// Declared from lowest to highest, so the &gt;= filter in GetUpdates keeps the given
		/// priority and every level above it.
		/// </summary>
		public enum Priorities
		{
			Optional,
			Normal,
			Important,
			Critical,
			Blocker
		}

		[XmlRoot("Update")]
		public class Update
		{
			[XmlAttribute()]
			[SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
			public string Product;

			[XmlAttribute()]
			[SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
			public string Version;

			[XmlAttribute]
			public Priorities Priority = Priorities.Normal;

			[XmlElement("Description")]
			[SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
			public List<Description> Descriptions = new List<Description>();

			[XmlElement()]
			public List<string> Website = new List<string>();

			[XmlElement("AppliesToMin")]
			[SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
			public string AppliesToMin;

			[XmlElement("AppliesToMax")]
			[SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
			public string AppliesToMax;

			[XmlElement("UpdateFile")]
			[SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
			public List<UpdateFile> UpdateFile = new List<UpdateFile>();
		}

		[XmlRoot("Description")]
		[SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
		public class Description
		{
			[XmlAttribute()]
			public string LangId = "en";

			[XmlText]
			[SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
			public string Text;
		}

		public class UpdateFile
		{
			[XmlAttribute()]
			public string FileName;

			[XmlAttribute()]
			public string Signature;

			[XmlText]
			public string Url;
		}

		public class Product
		{
			public Product(string name, string version)
			{
				Name = name;
				Version = version;
			}

			public string Name;
			public string Version;
		}

		public static List<Product> CurrentProducts = new List<Product>();
		public static string AppName = "";
		public static string UpdateUrl;

		public static XmlSerializer Serializer = new XmlSerializer(typeof(UpdateInfo));
		[XmlElement("Update")]
		public List<Update> Updates;

		public static void Setup(string appName, string updateUrl, params Product[] currentProducts)
		{
			AppName = appName;
			UpdateUrl = updateUrl;

			CurrentProducts = new List<Product>(currentProducts);
		}

		public static List<Update> GetUpdates(Priorities minPriority)
		{
			// A 204 response makes GetUpdateInfoXml return null, and the StringReader constructor
			// throws on null, so the caller gets an exception rather than an empty list.
			string xml = GetUpdateInfoXml(UpdateUrl);
			UpdateInfo info = Serializer.Deserialize(new StringReader(xml)) as UpdateInfo;

			List<Update> updates = new List<Update>();
			foreach (Product product in CurrentProducts)
			{
				// The break stops at the first qualifying update, so each product yields at most
				// one entry, and feed order decides which entry that is.
				foreach (var update in info.Updates)
				{
					if (update.Priority >= minPriority && DoesUpdateApply(update, product))
					{
						updates.Add(update);
						break;
					}
				}
			}

			return updates;
		}

		public static bool DoesUpdateApply(Update update, Product product)
		{
			// Product names must match exactly, including case.
			if (update.Product != product.Name)
				return false;

			// Example: installed 7.4 with update 7.5 and no AppliesToMax applies, but installed
			// 7.5 does not. Once AppliesToMax is set, Version is ignored: with a max of 7.3,
			// installed 7.4 is excluded. AppliesToMin then excludes anything below it.
			if (!String.IsNullOrEmpty(update.AppliesToMax))
			{
				if (CompareVersions(product.Version, update.AppliesToMax) > 0)
					return false;
			}
			else
			{
				if (CompareVersions(product.Version, update.Version) >= 0)
					return false;
			}
			if (!String.IsNullOrEmpty(update.AppliesToMin))
			{
				if (CompareVersions(product.Version, update.AppliesToMin) < 0)
					return false;
			}

			return true;
		}

		static string GetUpdateInfoXml(string updateUrl)
		{
			HttpWebRequest webrequest = WebRequest.Create(updateUrl) as HttpWebRequest;
			webrequest.Accept = "text/xml,text/plain,text/html";
			webrequest.UserAgent = "Paratext/7.0";
			webrequest.Headers[HttpRequestHeader.AcceptCharset] = "utf-8,ISO-8859-1";
			// Timeout is in milliseconds, so the request gives up after 10 seconds; the body is
			// decoded as UTF-8 whatever charset the server declares.
			webrequest.Timeout = 10000;
			using (HttpWebResponse response = (HttpWebResponse)webrequest.GetResponse())
			using (Stream strm = response.GetResponseStream())
			using (TextReader reader = new StreamReader(strm, Encoding.UTF8))
			{
				if (response.StatusCode == HttpStatusCode.NoContent)
					return null;
				return reader.ReadToEnd();
			}
		}

		public static int CompareVersions(string va, string vb)
		{
			// int.Parse throws FormatException on non-numeric or empty parts, for example "7.4b"
			// or "7..1".
			int[] a = va.Split('.').Select(s => int.Parse(s)).ToArray();
			int[] b = vb.Split('.').Select(s => int.Parse(s)).ToArray();
			// Missing parts count as 0, so "7.1" equals "7.1.0". Parts compare as numbers, so
			// "7.10" is newer than "7.9". The sign of the result follows CompareTo.
			for (int i = 0; i < Math.Max(a.Length, b.Length); i++)
			{
				int i1 = i < a.Length ? a[i] : 0;
				int i2 = i < b.Length ? b[i] : 0;
				int cmp = i1.CompareTo(i2);
				if (cmp != 0)
					return cmp;
			}
			return 0;
		}
	}
}

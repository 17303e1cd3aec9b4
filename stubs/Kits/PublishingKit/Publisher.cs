// Stands in for the maker's PublishingKit library: the publisher and its transports.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Renci.SshNet;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;

namespace TELTATRO.PublishingKit
{
	public enum PublishMethod
	{
		None,
		File,
		Ftp,
		Sftp,
		SqlDatabase,
		Central
	}

	public enum PublishConnectionModes
	{
		Passive,
		Active
	}

	/// <summary>
	/// Sends a target's output to one destination through the transport of its <see cref="Method"/>.
	/// </summary>
	public class Publisher
	{
		private PublishMethod mMethod;

		public static string SafeRegistryFolder => "PasswordSafe";

		public static Publisher Create(string publishType)
		{
			var publisher = new Publisher();
			publisher.InitializeFileTransporter(publishType);
			return publisher;
		}

		public void InitializeFileTransporter(string publishType)
		{
			Method = Enum.TryParse(publishType, true, out PublishMethod method) ? method : PublishMethod.None;
		}

		/// <summary>
		/// Setting the method picks its transport.
		/// </summary>
		public PublishMethod Method
		{
			get { return mMethod; }
			set
			{
				mMethod = value;
				FileTransporter = FileTransporter.Create(this);
			}
		}

		public FileTransporter FileTransporter { get; private set; }
		public bool UsesStoredCredentials => Method == PublishMethod.Ftp || Method == PublishMethod.Sftp;
		public bool UsesClientCredentials { get; set; }
		public int? ComputedPort => Port ?? (Method == PublishMethod.Sftp ? 22 : 21);
		public string CredentialDirectory => Directory?.Trim('/');

		#region /// Settings ///

		public bool OverwriteAllFiles { get; set; }
		public bool RemoveStaleFiles { get; set; }
		public string Host { get; set; }
		public int? Port { get; set; }
		public string Directory { get; set; }
		public bool AnonymousLogin { get; set; }
		public bool BasicLogin { get; set; }
		public string User { get; set; }
		public string Password { get; set; }
		public string CredentialsRegistryPath { get; set; }
		public string BearerTokenValue { get; set; }
		public string CentralApiUrl { get; set; }
		public string RemoteProcess { get; set; }
		public PublishConnectionModes ConnectionMode { get; set; }
		public IUrl SourceFolder { get; set; }
		public IUrl ProjectFolder { get; set; }
		public UrlList Files { get; set; }
		public bool UploadLogFile { get; set; }
		public CatapultTargetFile Target { get; set; }
		public ExecContext ExecContext { get; set; }
		public string Url { get; set; }
		public string SearchDestinationFileName { get; set; }
		public string SearchDestinationUrl { get; set; }

		#endregion

		public Task SendAsync()
		{
			return Task.Run(() => FileTransporter.Send());
		}
	}

	/// <summary>
	/// The transport of a publish method. This base has none: sending fails.
	/// </summary>
	public class FileTransporter
	{
		protected FileTransporter(Publisher publisher)
		{
			Publisher = publisher;
		}

		protected Publisher Publisher { get; }

		public static FileTransporter Create(Publisher publisher)
		{
			switch (publisher.Method)
			{
				case PublishMethod.File:
					return new FolderTransporter(publisher);
				case PublishMethod.Ftp:
					return new FtpTransporter(publisher);
				case PublishMethod.Sftp:
					return new SftpTransporter(publisher);
				case PublishMethod.Central:
					return new CentralTransporter(publisher);
				default:
					return new FileTransporter(publisher);
			}
		}

		/// <summary>
		/// Takes the destination's transport settings; "Directory" replaces the publisher's directory.
		/// </summary>
		public void ApplySettings(Dictionary<string, string> settings)
		{
			if (settings.TryGetValue("Directory", out string directory))
			{
				Publisher.Directory = directory;
			}
		}

		public virtual void Send()
		{
			throw new NotSupportedException(string.Format("No transport for publish type {0}.", Publisher.Method));
		}

		protected IEnumerable<IUrl> SourceFiles()
		{
			return FileSystem.Shared.CollectFiles(Publisher.SourceFolder, "*", FileTreeOperation.Recursive);
		}

		protected string RelativePath(IUrl file)
		{
			return file.ToRelative(Publisher.SourceFolder).ToString();
		}

		/// <summary>
		/// Each source file with its path on the server: <paramref name="root"/>, the publisher's
		/// directory and the file's path in the output. Each folder on the way is handed to
		/// <paramref name="createFolder"/> once.
		/// </summary>
		protected IEnumerable<Tuple<IUrl, string>> UploadPaths(string root, Action<string> createFolder)
		{
			var folders = new HashSet<string>();

			foreach (IUrl file in SourceFiles())
			{
				string[] parts = ((Publisher.Directory ?? "").Trim('/') + "/" + RelativePath(file)).Trim('/').Split('/');
				string path = root;

				for (int i = 0; i < parts.Length - 1; i++)
				{
					path += "/" + parts[i];

					if (folders.Add(path))
					{
						createFolder(path);
					}
				}

				yield return Tuple.Create(file, path + "/" + parts[parts.Length - 1]);
			}
		}
	}

	/// <summary>
	/// Copies the output into a folder: the destination's directory, relative to the project.
	/// </summary>
	public class FolderTransporter : FileTransporter
	{
		public FolderTransporter(Publisher publisher)
			: base(publisher)
		{
		}

		protected virtual IUrl DestinationFolder => new Url(Path.Combine(Publisher.ProjectFolder.ToFileSystemPath(), Publisher.Directory).TrimEnd('/') + "/", UrlParseOptions.UseFileSystem, UriKind.Absolute);

		public override void Send()
		{
			IUrl folder = DestinationFolder;
			var sent = new HashSet<IUrl>();

			foreach (IUrl file in SourceFiles())
			{
				IUrl copy = folder.AddFile(RelativePath(file));
				sent.Add(copy);

				if (Publisher.OverwriteAllFiles || !copy.DoesFileExist() || File.GetLastWriteTimeUtc(file.ToFileSystemPath()) > File.GetLastWriteTimeUtc(copy.ToFileSystemPath()))
				{
					FileSystem.Shared.CreateDirectory(copy.ToFolder());
					File.Copy(file.ToFileSystemPath(), copy.ToFileSystemPath(), true);
					Publisher.ExecContext.LogLine("Publish", "Published " + copy.ToFileSystemPath());
				}
			}

			if (Publisher.RemoveStaleFiles)
			{
				foreach (IUrl stale in FileSystem.Shared.CollectFiles(folder, "*", FileTreeOperation.Recursive).Where(f => !sent.Contains(f)))
				{
					FileSystem.Shared.TryDeleteFile(stale);
				}
			}
		}
	}

	/// <summary>
	/// A plain stand-in for the Central server's transport: it refuses without a user and password
	/// or a bearer token, and otherwise copies the output into the folder named by the config
	/// file's "CentralFolder" setting (the system temp folder's Central/ by default).
	/// </summary>
	public class CentralTransporter : FolderTransporter
	{
		public CentralTransporter(Publisher publisher)
			: base(publisher)
		{
		}

		protected override IUrl DestinationFolder => new Url(ConfigurationManager.AppSettings["CentralFolder"] ?? Path.Combine(Path.GetTempPath(), "Central"), UrlParseOptions.UseFileSystem, UriKind.Absolute).AddFolder(Publisher.Target.Name);

		public override void Send()
		{
			if (string.IsNullOrEmpty(Publisher.BearerTokenValue) && (string.IsNullOrEmpty(Publisher.User) || string.IsNullOrEmpty(Publisher.Password)))
			{
				throw new UnauthorizedAccessException("The Central server refused the publish: no user name and password or bearer token.");
			}

			base.Send();
		}
	}

	/// <summary>
	/// Uploads the output with FtpWebRequest to Host, ComputedPort and Directory.
	/// </summary>
	public class FtpTransporter : FileTransporter
	{
		public FtpTransporter(Publisher publisher)
			: base(publisher)
		{
		}

		public override void Send()
		{
			string root = string.Format("ftp://{0}:{1}", Publisher.Host, Publisher.ComputedPort);

			foreach (Tuple<IUrl, string> file in UploadPaths(root, MakeDirectory))
			{
				FtpWebRequest upload = Request(file.Item2, WebRequestMethods.Ftp.UploadFile);
				byte[] bytes = File.ReadAllBytes(file.Item1.ToFileSystemPath());

				using (Stream stream = upload.GetRequestStream())
				{
					stream.Write(bytes, 0, bytes.Length);
				}

				upload.GetResponse().Dispose();
				Publisher.ExecContext.LogLine("Publish", "Uploaded " + upload.RequestUri);
			}
		}

		private void MakeDirectory(string path)
		{
			try
			{
				Request(path, WebRequestMethods.Ftp.MakeDirectory).GetResponse().Dispose();
			}
			catch (WebException)
			{
				// The folder is already there.
			}
		}

		private FtpWebRequest Request(string uri, string method)
		{
			var request = (FtpWebRequest)WebRequest.Create(uri);
			request.Method = method;
			request.Proxy = null;
			request.UsePassive = Publisher.ConnectionMode == PublishConnectionModes.Passive;
			request.Credentials = Publisher.AnonymousLogin ? new NetworkCredential("anonymous", "anonymous@") : new NetworkCredential(Publisher.User, Publisher.Password);
			return request;
		}
	}

	/// <summary>
	/// Uploads the output with SSH.NET's SftpClient to Host, ComputedPort and Directory, logging in
	/// with User and Password. A directory without a leading slash is under the user's home folder.
	/// </summary>
	public class SftpTransporter : FileTransporter
	{
		public SftpTransporter(Publisher publisher)
			: base(publisher)
		{
		}

		public override void Send()
		{
			using (var client = new SftpClient(Publisher.Host, Publisher.ComputedPort.Value, Publisher.User, Publisher.Password))
			{
				client.Connect();
				string root = (Publisher.Directory ?? "").StartsWith("/") ? "" : client.WorkingDirectory.TrimEnd('/');

				void CreateDirectory(string path)
				{
					if (!client.Exists(path))
					{
						client.CreateDirectory(path);
					}
				}

				foreach (Tuple<IUrl, string> file in UploadPaths(root, CreateDirectory))
				{
					using (Stream stream = File.OpenRead(file.Item1.ToFileSystemPath()))
					{
						client.UploadFile(stream, file.Item2, true);
					}

					Publisher.ExecContext.LogLine("Publish", string.Format("Uploaded sftp://{0}:{1}{2}", Publisher.Host, Publisher.ComputedPort, file.Item2));
				}
			}
		}
	}
}

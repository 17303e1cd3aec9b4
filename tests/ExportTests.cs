/*
 * Exports the sample project through the console application's -export and -settings arguments and
 * checks what lands under the Exported folder. The settings name picks an export file in the
 * project's Exports folder. The tests write some of these files themselves, and their
 * DestinationPath "../../Exported" climbs from Project/Exports to the sample's root. Folder
 * exports copy files and keep each file's place relative to the project. A package export writes a
 * single zip. Missing or invalid export files end with codes in the 3000s and create nothing.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace TELTATRO.ConsoleCatapultCompilerKit.Tests
{
	public class ExportTests
	{
		[Fact]
		public void AFolderExportCopiesTheProject()
		{
			using (var sample = new Sample())
			{
				var result = sample.Run("-export", sample.Project, "-settings", "Copy", "-log");

				Assert.Equal(0, result.Code);
				// The export named Copy lands in Exported/Copy, with the project file at its top
				// and Content and Project below it, laid out as in the source.
				Assert.True(File.Exists(sample["Exported/Copy/Sample.flprj"]));
				Assert.True(File.Exists(sample["Exported/Copy/Content/Topics/Topic.htm"]));
				Assert.True(File.Exists(sample["Exported/Copy/Project/Targets/Web.fltar"]));
				// The export's log goes to the project's Reports folder under a name that begins
				// with the export's name. Single fails unless exactly one such log exists.
				Assert.Contains("Exported", File.ReadAllText(Directory.GetFiles(sample["Project/Reports"], "Copy - *.mclog").Single()));
			}
		}

		[Fact]
		public void ExportsOfSelectedFilesOrOneTargetCopyOnlyThose()
		{
			using (var sample = new Sample())
			{
				// The ContentFile Path is relative to the export file's folder, as DestinationPath
				// is, so ../../Content/Default.htm names the sample's Content/Default.htm.
				sample.Write("Project/Exports/Selected.flexp", "<CatapultExportProject DestinationType=\"SelectedFiles\" DestinationName=\"Selected\" DestinationPath=\"../../Exported\"><ContentFile Path=\"../../Content/Default.htm\" /></CatapultExportProject>");
				// TargetPath ../Targets/Print.fltar resolves from Project/Exports to
				// Project/Targets/Print.fltar, which is the only target file this export keeps.
				sample.Write("Project/Exports/One.flexp", "<CatapultExportProject DestinationType=\"SingleProjectFile\" TargetPath=\"../Targets/Print.fltar\" DestinationName=\"One\" DestinationPath=\"../../Exported\" />");

				Assert.Equal(0, sample.Run("-export", sample.Project, "-settings", "Selected").Code);
				Assert.Equal(0, sample.Run("-export", sample.Project, "-settings", "One").Code);

				Assert.True(File.Exists(sample["Exported/Selected/Content/Default.htm"]));
				// Only the listed files are copied, so the Topics folder beside Default.htm is
				// never created.
				Assert.False(Directory.Exists(sample["Exported/Selected/Content/Topics"]));
				Assert.True(File.Exists(sample["Exported/One/Project/Targets/Print.fltar"]));
				// Web.fltar is a target file other than TargetPath, so it is left out.
				Assert.False(File.Exists(sample["Exported/One/Project/Targets/Web.fltar"]));
			}
		}

		[Fact]
		public void APackageExportWritesAZipWithoutUserFilesOrBinding()
		{
			using (var sample = new Sample())
			{
				// Binds the project to source control, so the test can check that the package
				// drops the binding while the project file on disk keeps it.
				sample.Write("Sample.flprj", "<CatapultProject SourceControlProvider=\"Git\" />");

				var result = sample.Run("-export", sample.Project, "-settings", "Package");

				Assert.Equal(0, result.Code);
				Assert.Contains("bound to source control", result.Out);
				Assert.Contains("Git", File.ReadAllText(sample.Project));

				// A package export writes one zip file under Exported instead of a folder of
				// copied files.
				using (var zip = ZipFile.OpenRead(sample["Exported/Package.flprjzip"]))
				{
					var entries = zip.Entries.Select(e => e.FullName).ToList();
					Assert.Contains("Content/Topics/Topic.htm", entries);
					Assert.Contains("Project/Targets/All.flbat", entries);
					// Content and batch files are packaged, but no file ending in .fluser may be.
					Assert.DoesNotContain(entries, e => e.EndsWith(".fluser"));

					using (var project = new StreamReader(zip.GetEntry("Sample.flprj").Open()))
					{
						// The packaged project file has no SourceControlProvider attribute, while
						// the original, checked above, still names Git.
						Assert.DoesNotContain("SourceControlProvider", project.ReadToEnd());
					}
				}
			}
		}

		[Fact]
		public void AContentExportAttachesTheContentAnalyzer()
		{
			using (var sample = new Sample())
			{
				// A SingleContentFiles export with a FileTagExpression; the run must report in its
				// output that the content analyzer was attached.
				sample.Write("Project/Exports/Tagged.flexp", "<CatapultExportProject DestinationType=\"SingleContentFiles\" FileTagExpression=\"Status\" DestinationName=\"Tagged\" DestinationPath=\"../../Exported\" />");

				var result = sample.Run("-export", sample.Project, "-settings", "Tagged");

				Assert.Equal(0, result.Code);
				Assert.Contains("Content analyzer attached", result.Out);
			}
		}

		[Fact]
		public void InvalidExportFilesEndWithTheirCodes()
		{
			using (var sample = new Sample())
			{
				// This file has no DestinationName.
				sample.Write("Project/Exports/NoName.flexp", "<CatapultExportProject DestinationPath=\"../../Exported\" />");
				// A SelectedFiles export with no ContentFile or ProjectFile element.
				sample.Write("Project/Exports/NoFiles.flexp", "<CatapultExportProject DestinationType=\"SelectedFiles\" DestinationName=\"A\" DestinationPath=\"../../Exported\" />");
				// A MultipleContentFiles export with neither ConditionTagExpression nor
				// FileTagExpression.
				sample.Write("Project/Exports/NoCondition.flexp", "<CatapultExportProject DestinationType=\"MultipleContentFiles\" DestinationName=\"A\" DestinationPath=\"../../Exported\" />");
				// DestinationType names no ExportProjectType value, so the file can't be parsed.
				sample.Write("Project/Exports/Broken.flexp", "<CatapultExportProject DestinationType=\"Nope\" />");

				// 3001 means no export file has that name. The written files follow in order: no
				// name gives 3004, an empty selection 3012, NoCondition 3010 and the unparsable
				// file 3002.
				Assert.Equal(3001, sample.Run("-export", sample.Project, "-settings", "Nope").Code);
				Assert.Equal(3004, sample.Run("-export", sample.Project, "-settings", "NoName").Code);
				Assert.Equal(3012, sample.Run("-export", sample.Project, "-settings", "NoFiles").Code);
				Assert.Equal(3010, sample.Run("-export", sample.Project, "-settings", "NoCondition").Code);
				Assert.Equal(3002, sample.Run("-export", sample.Project, "-settings", "Broken").Code);
				// None of the failed exports creates the destination folder.
				Assert.False(Directory.Exists(sample["Exported"]));
			}
		}
	}
}

/*
 * Chooses an icon for an operation and opens or reveals an operation's output files with the
 * shell. ImageForOperation dispatches on the runtime type to either the legacy or the core lookup.
 * Both lookups try the first destination file's shell icon, then an icon for its extension, and
 * then an icon for a declared file type. Either lookup can return null. The QuickLook,
 * OpenOrReveal and Reveal helpers start processes and swallow all exceptions.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

using ViewKit;

using NORSANEX;
using System.Diagnostics;
using System.Windows.Media;

namespace CydaTra
{
	public static class OperationHelper
	{
		public static ImageSource ImageForOperation(object operation)
		{
			if (operation is LegacyOperation legacyOperation)
			{
				return ImageForLegacyOperation(legacyOperation);
			}
			else if (operation is Operation coreOperation)
			{
				return ImageForCoreOperation(coreOperation);
			}
			// This named image is used only for objects that are neither operation type; the two
			// typed lookups return null rather than this image.
			return Image.ImageNamed("cydaTra3");
		}

		private static ImageSource ImageForCoreOperation(Operation operation)
		{
			ImageSource retval = null;

			// A file icon is attempted only for a finished, successful operation with at least one
			// destination; only the first destination is used.
			if (operation.finished() && operation.error().success() && operation.destinationFiles().Count > 0)
			{
				try
				{
					if (File.Exists(operation.destinationFiles()[0]) || Directory.Exists(operation.destinationFiles()[0]))
					{
						FileAttributes attr;
						try
						{
							// If the attributes cannot be read, the entry is treated as a file and
							// gets the 128 argument rather than the directory's 16.
							attr = File.GetAttributes(operation.destinationFiles()[0]);
						}
						catch
						{
							attr = FileAttributes.Normal;
						}
						if ((attr & FileAttributes.Directory) == FileAttributes.Directory)
						{
							retval = NORSANEX.Helpers.FS.ImageSourceForPath(operation.destinationFiles()[0], NORSANEX.Helpers.FS.ShellIconSize.Jumbo, 16);
						}
						else
						{
							retval = NORSANEX.Helpers.FS.ImageSourceForPath(operation.destinationFiles()[0], NORSANEX.Helpers.FS.ShellIconSize.Jumbo, 128);
						}
					}
					else
					{
						// When the output no longer exists, an icon is still derived from its
						// name's extension.
						try
						{
							string ext = Path.GetExtension(operation.destinationFiles()[0]);
							if (!ext.StartsWith("."))
							{
								ext = "." + ext;
							}
							retval = NORSANEX.Helpers.FS.ImageSourceForFileExtension(ext, NORSANEX.Helpers.FS.ShellIconSize.Jumbo, 128);
						}
						catch { }
					}
				}
				catch
				{
				}

				if (retval != null)
				{
					return retval;
				}
			}

			// Reached when the operation is unfinished, failed or has no destinations, or when the
			// icon lookups above yielded null.
			if (operation.mimeType().@extension().Length > 0)
			{
				string ext = operation.mimeType().@extension();
				if (!ext.StartsWith("."))
				{
					ext = "." + ext;
				}
				retval = NORSANEX.Helpers.FS.ImageSourceForFileExtension(ext, NORSANEX.Helpers.FS.ShellIconSize.Jumbo, 128);
				if (retval != null)
				{
					return retval;
				}
			}

			return null;
		}

		private static ImageSource ImageForLegacyOperation(LegacyOperation operation)
		{
			ImageSource retval = null;

			// An explicit icon path takes precedence over any file-derived icon.
			if (operation.IconPath.Length > 0)
			{
				try
				{
					retval = Image.ImageNamed(operation.IconPath);
					if (retval != null)
					{
						return retval;
					}
				}
				catch { }
			}

			if (operation.OperationStatus == LegacyOperation.Status.Finished && operation.DestinationFilenames.Length > 0)
			{
				try
				{
					if (File.Exists(operation.DestinationFilenames[0]) || Directory.Exists(operation.DestinationFilenames[0]))
					{
						FileAttributes attr;
						try
						{
							attr = File.GetAttributes(operation.DestinationFilenames[0]);
						}
						catch
						{
							attr = FileAttributes.Normal;
						}
						if ((attr & FileAttributes.Directory) == FileAttributes.Directory)
						{
							retval = NORSANEX.Helpers.FS.ImageSourceForPath(operation.DestinationFilenames[0], NORSANEX.Helpers.FS.ShellIconSize.Jumbo, 16);
						}
						else
						{
							retval = NORSANEX.Helpers.FS.ImageSourceForPath(operation.DestinationFilenames[0], NORSANEX.Helpers.FS.ShellIconSize.Jumbo, 128);
						}
					}
					else
					{
						try
						{
							string ext = Path.GetExtension(operation.DestinationFilenames[0]);
							if (!ext.StartsWith("."))
							{
								ext = "." + ext;
							}
							retval = NORSANEX.Helpers.FS.ImageSourceForFileExtension(ext, NORSANEX.Helpers.FS.ShellIconSize.Jumbo, 128);
						}
						catch { }
					}
				}
				catch
				{
				}

				if (retval != null)
				{
					return retval;
				}
			}

			// Like the mime type extension in the core lookup, this is the last resort, and the
			// dot is prepended when it is missing.
			if (operation.DestinationFileType.Length > 0)
			{
				string ext = operation.DestinationFileType;
				if (!ext.StartsWith("."))
				{
					ext = "." + ext;
				}
				retval = NORSANEX.Helpers.FS.ImageSourceForFileExtension(ext, NORSANEX.Helpers.FS.ShellIconSize.Jumbo, 128);
				if (retval != null)
				{
					return retval;
				}
			}

			return null;
		}
		
		public static void QuickLook(Shared.Operations.IOperationItem item)
		{
			try
			{
				// The single try wraps the loop, so an exception on one file stops the remaining
				// files from being opened.
				if (item.DestinationFilenames is string[] filenames)
				{
					foreach (var file in filenames)
					{
						if (Directory.Exists(file))
						{
							Process.Start("explorer.exe", "\"" + file + "\"");
						}
						else
						{
							Process.Start(file);
						}
					}
				}
				else if (item.DestinationPath is string path)
				{
					Process.Start(path);
				}
			}
			catch { }
		}

		public static void OpenOrReveal(Shared.Operations.IOperationItem item)
		{
			if (!item.HasFiles)
			{
				return;
			}

			// A single file is opened directly; several files, or no filename array, fall through
			// to revealing the containing location.
			if (item.DestinationFilenames is string[] filenames && filenames.Length == 1)
			{
				try
				{
					Process.Start(filenames.First());
				}
				catch { }
			}
			else
			{
				Reveal(item);
			}
		}

		public static void Reveal(Shared.Operations.IOperationItem item)
		{
			try
			{
				// A non-empty DestinationPath wins; otherwise the folder of the first filename is
				// opened, and nothing happens if neither exists.
				if (item.DestinationPath is string path && path.Length > 0)
				{
					Process.Start(path);
				}
				else
				{
					if (item.DestinationFilenames is string[] filenames && filenames.Length > 0)
					{
						Process.Start(Path.GetDirectoryName(filenames[0]));
					}
				}
			}
			catch { }
		}
	}
}

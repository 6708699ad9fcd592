using System;
using System.Linq;
using System.IO;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using AldaTec.Diagnostics;
using AldaTec.Platform;
using File = System.IO.File;

namespace AldaTec.CopyMove
{
	/// <summary>
	/// REST Web service for reading and removing zip file exports used for offline data transfer.
	/// </summary>
	public class ZipFileHandler : IHttpHandler
	{
		readonly ILog log = LogManager.GetLogger();

		/// <summary>
		/// Not reusable, so each request gets a new handler instance and logger field.
		/// </summary>
		public bool IsReusable { get { return false; } }

		/// <summary>
		/// Process an HTTP web request.
		/// </summary>
		/// <param name="context">The Http request context to process.</param>
		public void ProcessRequest(HttpContext context)
		{
			ProcessRequestMethodAndEnd(context);
		}

		/// <summary>
		/// Process a web request.
		/// </summary>
		/// <param name="context">The context to process.</param>
		void ProcessRequestMethodAndEnd(HttpContext context)
		{
            switch (context.Request.HttpMethod)
            {
                case "GET": // READ
                    {
                        SendZipFile(context);
                        break;
                    }
                case "POST": // CREATE
                case "PUT": // UPDATE
                    {
                        SaveZipFile(context);
                        break;
                    }
                case "DELETE": // DELETE
                    {
                        DeleteZipFile(context);
                        break;
                    }
                case "OPTIONS":
                    {
                        OptionsZipFile(context);
                        break;
                    }
                // Unsupported methods get 405 with headers cleared.
                default:
                    {
                        context.Response.ClearHeaders();
                        context.Response.StatusCode = (int)HttpStatusCode.MethodNotAllowed;
                        break;
                    }
            }

			// Every method ends the response here, including paths that only set an error status
			// code.
			context.Response.End();
		}

		/// <summary>
		/// Report the HTTP methods supported by the handler.
		/// </summary>
		/// <param name="context">The context to process.</param>
		static void OptionsZipFile(HttpContext context)
		{
			context.Response.AddHeader("Allow", "DELETE,GET,POST,PUT,OPTIONS");
			context.Response.StatusCode = (int)HttpStatusCode.OK;
		}

		/// <summary>
		/// Send a zip file to the requestor.
		/// </summary>
		/// <param name="context">The context to process.</param>
		void SendZipFile(HttpContext context)
		{
			log.Debug("SendZipFile");
			string fileName;
			if (ParseFileName(context, out fileName))
			{
				// The file name is parsed first, so a missing or bad tid gets 400 before any file
				// access. The file access itself runs as the process account.
				BRIRERELHelper.RunAsProcessAccount(delegate
				{
					SendZipFile(context, fileName);
				});
			}
		}

		/// <summary>
		/// Send a zip file to the requestor.
		/// </summary>
		/// <param name="context">The context to process.</param>
		/// <param name="fileName">The fileName to lookup and save the file as.</param>
		void SendZipFile(HttpContext context, string fileName)
		{
			log.Debug("SendZipFile: {0}", fileName);

			try
			{
				var temporaryFilesLocation = CopyMoveApplication.Settings.TemporaryFilesLocation;
				var temporaryFileName = Path.Combine(temporaryFilesLocation, fileName);

				var fileInfo = new FileInfo(temporaryFileName);
				// FileInfo.Length throws FileNotFoundException for a missing file. That happens
				// before any header is set, so the request ends in 404.
				var contentLength = fileInfo.Length;

				context.Response.ContentType = "application/zip";
				context.Response.AddHeader("Content-Disposition", "attachment;filename=CopyMoveExport.zip");
				context.Response.AddHeader("Content-Length", contentLength.ToString(CultureInfo.InvariantCulture));
				context.Response.AddHeader("Pragma", "no-cache");
				context.Response.AddHeader("Cache-Control", "private, no-cache");
				context.Response.StatusCode = (int)HttpStatusCode.OK;

				// Disable buffering so the file is streamed to the client
				context.Response.Buffer = false;

				context.Response.Flush();

				// Stream the file to the response buffer
				context.Response.WriteFile(temporaryFileName);
			}
			catch (FileNotFoundException e)
			{
				log.Info(e.Message, e);
				context.Response.StatusCode = (int)HttpStatusCode.NotFound;
			}
			catch (DirectoryNotFoundException e)
			{
				log.Info(e.Message, e);
				context.Response.StatusCode = (int)HttpStatusCode.NotFound;
			}
			catch (IOException e)
			{
				log.Error(e.Message, e);
				context.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
			}
		}

		/// <summary>
		/// Save a zip file uploaded by the requestor.
		/// </summary>
		/// <param name="context">The context to process.</param>
		void SaveZipFile(HttpContext context)
		{
			log.Debug("SaveZipFile");
			// Exactly one file per request is accepted. Zero or several files throw.
			if (context.Request.Files.Count == 1)
			{
				string fileName;
				if (ParseFileName(context, out fileName))
				{
					BRIRERELHelper.RunAsProcessAccount(delegate
					{
						SaveZipFile(context, fileName);
					});
				}
			}
			else
			{
				throw new HttpRequestValidationException("Attempt to upload chunked file containing more than one fragment per request");
			}
		}

		/// <summary>
		/// Saves a zip file uploaded by the requestor.
		/// </summary>
		/// <param name="context">The context to process.</param>
		/// <param name="fileName">The fileName to lookup and save the file as.</param>
		[SuppressMessage("SPCAF.Rules.SupportabilityGroup", "SPC030207:DoNotWriteToFileSystem", Justification = "By design - temporary disk storage is required for ZIP file upload.")]
		void SaveZipFile(HttpContext context, string fileName)
		{
			log.Debug("SaveZipFile: {0}", fileName);

			Stream reader = null;
			FileStream writer = null;
			try
			{
				var settings = CopyMoveApplication.Settings;
				var outputFileName = Path.Combine(settings.TemporaryFilesLocation, fileName);

				if (!Directory.Exists(settings.TemporaryFilesLocation))
				{
					Directory.CreateDirectory(settings.TemporaryFilesLocation);
				}

				reader = context.Request.Files[0].InputStream;
				// CreateNew throws an IOException if the file already exists, so re-sending the
				// same tid and cid returns 500 instead of overwriting the file.
				writer = new FileStream(outputFileName, FileMode.CreateNew, FileAccess.Write);

				const int bufferSize = 1024;
				var buffer = new byte[bufferSize];
				// Copies in 1024-byte blocks until Read returns 0 at the end of the upload stream.
				var read = reader.Read(buffer, 0, bufferSize);
				while (read > 0)
				{
					writer.Write(buffer, 0, read);
					read = reader.Read(buffer, 0, bufferSize);
				}
				writer.Flush();
			}
			catch (IOException e)
			{
				log.Error(e.Message, e);
				context.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
			}
			finally
			{
				// The file stream is disposed before the upload stream.
				if (writer != null)
				{
					writer.Dispose();
				}
				if (reader != null)
				{
					reader.Dispose();
				}
			}
		}

		/// <summary>
		/// Handle a request to delete a zip file.
		/// </summary>
		/// <param name="context">The context to process.</param>
		void DeleteZipFile(HttpContext context)
		{
			log.Debug("DeleteZipFile");
			string fileName;
			if (ParseFileName(context, out fileName))
			{
				BRIRERELHelper.RunAsProcessAccount(delegate
				{
					DeleteZipFile(context, fileName);
				});
			}
		}

		/// <summary>
		/// Resolve the location of the zip file to delete; the file itself is left in place.
		/// </summary>
		/// <param name="context">The context to process.</param>
		/// <param name="fileName">The file name of the zip file.</param>
		[SuppressMessage("SPCAF.Rules.SupportabilityGroup", "SPC030207:DoNotWriteToFileSystem", Justification = "By design - temporary disk storage is required for ZIP file upload.")]
		void DeleteZipFile(HttpContext context, string fileName)
		{
			log.Debug("DeleteZipFile: {0}", fileName);
			try
			{
				var settings = CopyMoveApplication.Settings;
				var outputFileName = Path.Combine(settings.TemporaryFilesLocation, fileName);
				// File.Delete raises no error for a missing file, but a missing directory raises
				// DirectoryNotFoundException, an IOException, which gives 500.
				File.Delete(outputFileName);
			}
			catch (IOException e)
			{
				log.Error(e.Message, e);
				context.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
			}
		}

		/// <summary>
		/// Parse the filename of the temporary zip file from the uploaded request information.
		/// </summary>
		/// <param name="context">The context to process.</param>
		/// <param name="fileName">The unique file name to return.</param>
		bool ParseFileName(HttpContext context, out string fileName)
		{
			fileName = null;
			try
			{
				var parameterTransactionId = context.Request["tid"];
				if (!string.IsNullOrEmpty(parameterTransactionId))
				{
					// Preserve the guid (32 characters).
					var uniqueValueTag = new Guid(parameterTransactionId).ToString("N");

					string fileExtension = ".zip";

					if (context.Request.Form != null)
					{
						// cid is read only from the form body, while tid may come from the query
						// string or the form.
						var parameterContentId = context.Request.Form["cid"];
						if (!string.IsNullOrEmpty(parameterContentId))
						{
							// Preserve the index number: convert the number to string and ensure it is 4 digits long (%d%d%d%d).
							var contentId = int.Parse(parameterContentId, CultureInfo.CurrentCulture);
							// D4 pads to at least four digits. For example, cid 7 gives
							// "_0007.zip.chunk" and cid 12345 gives "_12345.zip.chunk".
							uniqueValueTag = uniqueValueTag + "_" + contentId.ToString("D4");
							fileExtension = ".zip.chunk";
						}
					}

					// Unique TransactionId + ContentNumber SHOULD result in a unique file name (no unexpected collisions).
					fileName = uniqueValueTag + fileExtension;
					return true;
				}

				// A missing or empty tid gives 400 and false.
				context.Response.StatusCode = (int)HttpStatusCode.BadRequest;
			}
			catch (FormatException e)
			{
				log.Info(e.Message, e);
				context.Response.StatusCode = (int)HttpStatusCode.BadRequest;
			}
			return false;
		}
	}
}

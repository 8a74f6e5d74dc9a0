/*
 * Wraps one shared HttpClient behind the static Instance. ConfigureProxy disposes the current
 * client before replacing Instance, so any reference kept to the old instance must not be used
 * afterwards. HttpClient timeouts surface as WebException with Timeout status. Downloads go to a
 * temp file that replaces the destination only after it is complete, and JSON posts can be sent
 * gzip-compressed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Lumisoft.IO;

public class HttpClientService
{
	private readonly HttpClient client;

	/// <summary>
	/// The default instance uses no proxy.
	/// </summary>
	public static HttpClientService Instance { get; private set; } = new(proxyAddress: null, proxyUserName: null, proxyPassword: null);

	public static void ConfigureProxy(string proxyAddress, string? proxyUserName = null, string? proxyPassword = null)
	{
		Instance.client.Dispose();
		Instance = new HttpClientService(proxyAddress, proxyUserName, proxyPassword);
	}

	private HttpClientService(string? proxyAddress = null, string? proxyUserName = null, string? proxyPassword = null)
	{
		WebProxy? proxy = null;
		if (proxyAddress != null)
		{
			// The true argument bypasses the proxy for local addresses.
			proxy = new WebProxy(proxyAddress, true);
			// Credentials are set only when both the user name and the password are given.
			if (proxyUserName != null && proxyPassword != null)
			{
				proxy.Credentials = new NetworkCredential(proxyUserName, proxyPassword);
			}
		}

		// UseProxy is false when no proxy is given, so the system default proxy is not used
		// either. Pooled connections are replaced after five minutes.
		client = new HttpClient(new SocketsHttpHandler
		{
			Proxy = proxy,
			UseProxy = proxy != null,
			PooledConnectionLifetime = TimeSpan.FromMinutes(5)
		});

		// This omits "Expect: 100-continue", so request bodies are sent without waiting for an
		// interim response.
		client.DefaultRequestHeaders.ExpectContinue = false;
		client.DefaultRequestHeaders.Add("User-Agent", "Lumisoft");
	}

	public Task<HttpResponseMessage> GetAsync(Uri url)
	{
		return client.GetAsync(url);
	}

	public async Task<string> GetStringAsync(Uri url)
	{
		try
		{
			return await client.GetStringAsync(url).ConfigureAwait(false);
		}
		catch (TaskCanceledException ex) when (ex.InnerException is TimeoutException innerException)
		{
			throw new WebException(innerException.Message, ex, WebExceptionStatus.Timeout, null);
		}
	}

	public async Task DownloadFileAsync(Uri url, string destinationPath, IProgress<double>? progress = null, CancellationToken cancellationToken = default)
	{
		// The GUID name keeps concurrent downloads from sharing a temp file.
		string tmpPath = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.tmp");
		try
		{
			await DownloadFileTempAsync(url, tmpPath, progress, cancellationToken).ConfigureAwait(false);
			// This runs only after the whole body is written, so a failed or cancelled download
			// never overwrites destinationPath.
			File.Move(tmpPath, destinationPath, true);
		}
		catch (TaskCanceledException ex) when (ex.InnerException is TimeoutException innerException)
		{
			throw new WebException(innerException.Message, ex, WebExceptionStatus.Timeout, null);
		}
		finally
		{
			// This runs on every path; after a successful move the temp path no longer exists.
			File2.TryDelete(tmpPath);
		}
	}

	private async Task DownloadFileTempAsync(Uri url, string destination, IProgress<double>? progress, CancellationToken ct)
	{
		using HttpResponseMessage response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false);
		response.EnsureSuccessStatusCode();

		// A missing Content-Length gives 0, which turns off both progress reports and file
		// preallocation.
		long contentSize = response.Content.Headers.ContentLength ?? 0;
		bool canReportProgress = contentSize != 0 && progress != null;
		double totalRead = 0;
		int iteration = 0;

		byte[] buffer = new byte[4096];
		FileStreamOptions fileStreamOptions = new()
		{
			Mode = FileMode.Create,
			Access = FileAccess.Write,
			Share = FileShare.None,
			BufferSize = buffer.Length,
			Options = FileOptions.Asynchronous | FileOptions.SequentialScan,
			PreallocationSize = contentSize,
		};

		using Stream contentStream = await response.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
		using FileStream fileStream = new(destination, fileStreamOptions);
		while (true)
		{
			ct.ThrowIfCancellationRequested();
			int read = await contentStream.ReadAsync(buffer.AsMemory(0, buffer.Length), ct).ConfigureAwait(false);
			if (read == 0)
			{
				// EOF
				if (canReportProgress)
				{
					// Ensure progress is reported as 100% at the end
					progress!.Report(100);
				}
				break;
			}

			Debug.Assert(read > 0);
			await fileStream.WriteAsync(buffer.AsMemory(0, read), ct).ConfigureAwait(false);
			totalRead += read;

			// Progress is reported every 128 reads. Example: with contentSize 1048576 and 128 full
			// 4096-byte reads, totalRead is 524288, so 50 is reported. totalRead is a double, so
			// the division is not truncated.
			if (canReportProgress && ++iteration % 128 == 0)
			{
				// Calculate and report progress
				progress!.Report(totalRead / contentSize * 100);
			}
		}
	}

	public Task<HttpResponseMessage> PostJsonAsync(Uri uri, string json, bool compressed)
	{
		HttpContent content = new StringContent(json, Encoding.UTF8, "application/json");

		if (compressed)
		{
			content = new GzipContent(content);
		}

		return client.PostAsync(uri, content);
	}

	private sealed class GzipContent : HttpContent
	{
		private readonly HttpContent _httpContent;

		/// <summary>
		/// Reporting the length as unknown means the compressed size need not be computed ahead of
		/// time, and the body is streamed as it is compressed.
		/// </summary>
		protected override bool TryComputeLength(out long length)
		{
			length = -1L;
			return false;
		}

		protected override async Task SerializeToStreamAsync(Stream stream, TransportContext? context)
		{
			using GZipStream compressedStream = new(stream, CompressionMode.Compress, true);
			await _httpContent.CopyToAsync(compressedStream).ConfigureAwait(false);
		}

		public GzipContent(HttpContent httpContent)
		{
			_httpContent = httpContent;

			Headers.ContentEncoding.Add("gzip");

			// This copies the inner headers, such as the JSON Content-Type, so the receiver sees
			// the original type together with the gzip encoding.
			foreach ((string key, IEnumerable<string> values) in _httpContent.Headers)
			{
				Headers.TryAddWithoutValidation(key, values);
			}
		}
	}
}

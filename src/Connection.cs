/*
 * Base class for request/response transports. Request logs the outgoing JSON, calls the
 * overridable PerformRequest with retries, logs the reply and returns it, and JsonRequest parses
 * that reply into a JsonObject. All logging goes through the static Print methods into one
 * RichTextBox shared by every instance and thread; with no box set, printing does nothing.
 */
using System;
using System.Net;
using System.Windows.Forms;
using System.Drawing;
using Jayrock.Json;
using Jayrock.Json.Conversion;

namespace RENMENO.WebBox.RPC
{
	/// <summary>
	/// Summary description for Connection.
	/// </summary>
	public abstract class Connection
	{
		/// <summary>
		/// Shared by all connections; Print writes nothing until this is assigned.
		/// </summary>
		protected static RichTextBox _logTextBox = null;
		public static RichTextBox LogTextBox
		{
			get { return _logTextBox; }
			set { _logTextBox = value; }
		}
		public static Color DefaultColor = SystemColors.WindowText;
		public static Color SendColor = Color.Green;
		public static Color ReceiveColor = Color.Blue;
		public static Color WarningColor = Color.Orange;
		public static Color ErrorColor = Color.Red;
		public static bool AutoScroll = false;

		/// <summary>
		/// Matches Print(Color, string), so a call from a worker thread can be marshalled onto the
		/// log box's thread.
		/// </summary>
		private delegate void PrintDelegate(Color color, string text); 
		public static void Print(string text)
		{
			Print(DefaultColor, text);
		}
		public static void Print(Color color, string text)
		{
			if (_logTextBox != null)
			{
				if (_logTextBox.InvokeRequired)
				{ // we are not the owning thread
					// Invoke blocks until the owning thread has run this same overload, which then
					// takes the else branch, so log lines keep the order of the calls.
					_logTextBox.Invoke(new PrintDelegate(Print), new object[] {color, text});
				}
				else
				{
					// An empty selection at the end makes the SelectedText assignment an append,
					// and SelectionColor colours only the inserted text.
					_logTextBox.SelectionStart = _logTextBox.Text.Length;
					_logTextBox.SelectionLength = 0;
					_logTextBox.SelectionColor = color;
					try
					{
						_logTextBox.SelectedText = text;
					}
					catch (Exception)
					{
						// Fallback that replaces the whole log with this text.
						_logTextBox.Text = text;
					}
					/* scroll to end */
					Point point = _logTextBox.GetPositionFromCharIndex(_logTextBox.SelectionStart);
					// Scrolls only when the insertion point lies below the visible height;
					// AutoScroll also gives the box focus.
					if (point.Y > _logTextBox.Height)
					{
						_logTextBox.ScrollToCaret();
						if (AutoScroll) _logTextBox.Focus();
					}
				}
			}
		}

		protected string _parameter = String.Empty;

		/// <summary>
		/// Constructor
		/// </summary>
		public Connection()
		{
			_parameter = "192.168.0.168";
		}

		public virtual bool Open()
		{
			// The base version only logs, yet reports success.
			Print(ErrorColor, "ERROR: Not implemented!");
			return true;
		}

		public virtual bool Open(string parameter)
		{
			_parameter = parameter;
			// Only stores the target that PerformRequest uses; nothing is contacted here.
			Print(String.Format("\nConnecting to {0}.", _parameter));
			return true;
		}

		public virtual bool Close()
		{
			return true;
		}

		/// <summary>
		/// A WebException thrown by an override makes Request retry; any other exception ends
		/// Request with "{}".
		/// </summary>
		protected virtual string PerformRequest(string request)
		{
			Print(ErrorColor, "ERROR: Not implemented!");
			return String.Empty;
		}

		public string Request(string request)
		{
			Print(String.Format("\n\n{0}: Sending:\n", DateTime.Now));
			Print(SendColor, Procedures.IndentJSONString(request));
			string response = "{}";
			// A WebException counts as transient and is retried while the counter, starting at 2,
			// stays at zero or above: three sends at most. A reply or any other exception ends the
			// loop; failures leave "{}", so parsing still yields an object.
			bool retry = false;
			int retryCounter = 2;
			do
			{
				retry = false;
				try
				{
					response = PerformRequest(request);
				}
				catch (WebException e)
				{
					Print(WarningColor, 
						String.Format("\n\n{0}: WARNING: {1}\nRetrying...\n", DateTime.Now, e));
					retryCounter--;
					retry = (retryCounter >= 0);
				}
				catch (Exception e)
				{
					Print(ErrorColor, 
						String.Format("\n\n{0}: ERROR: {1}", DateTime.Now, e));
					response = "{}";
				}
			} while (retry);
			Print(String.Format("\n\n{0}: Received:\n", DateTime.Now));
			Print(ReceiveColor, Procedures.IndentJSONString(response));
			return response;
		}

		public JsonObject JsonRequest(string request)
		{
			// The reply must be a JSON object, because any other JSON value makes this cast throw.
			return (JsonObject)JsonConvert.Import(Request(request));
		}

	}
}

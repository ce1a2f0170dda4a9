/*
 * Creates, updates, enables, disables and removes Windows Task Scheduler tasks in the TVT folder
 * by running schtasks.exe, choosing the action from the first command-line word. To create or
 * update a task it copies an XML task template from the install directory to a temp file beside it
 * and removes top-level Signature elements. It then fills in dates, the trigger day, the command
 * path and the arguments, and passes the temp file to schtasks /Create /XML. Each schtasks run is
 * hidden and waited on before the next step starts, so a delete finishes before the matching
 * create. Exceptions that reach Main are swallowed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace ConfigScheduledTask
{
	/// <summary>
	/// All state lives in static fields, so one process run handles exactly one command.
	/// </summary>
	internal class ConfigScheduledTask
	{
		/// <summary>
		/// Every path below is built by plain concatenation, so this registry value must end with a
		/// path separator, as in "C:\Dir\" + "tvsuShim.exe". OpenSubKey and GetValue return null
		/// when the key or value is absent, and the ToString call then throws during type
		/// initialisation.
		/// </summary>
		private static string TVSUInsallDir = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Evritra\\System Update").GetValue("InstallationDir").ToString();

		/// <summary>
		/// Template with a ScheduleByMonth trigger, filled in only by UpdateXML for the monthly
		/// variant of the main task.
		/// </summary>
		private static string XMLPath = TVSUInsallDir + "TVSUUpdateTask.xml";

		private static string XMLLoginPath = TVSUInsallDir + "TVSUUpdateTask_Login.xml";

		/// <summary>
		/// Template with a ScheduleByWeek trigger, used both for the main task's weekly schedule
		/// and for the _Weekly task.
		/// </summary>
		private static string XMLWeeklyPath = TVSUInsallDir + "TVSUUpdateTask_Weekly.xml";

		private static string XMLUserLogOnPath = TVSUInsallDir + "TVSUUpdateTask_UserLogOn.xml";

		/// <summary>
		/// Temp files are overwritten on every run by File.Copy with overwrite set, and are left on
		/// disk after schtasks reads them.
		/// </summary>
		private static string tempXMLPath = TVSUInsallDir + "tmpTVSUUpdateTask.xml";

		private static string tempLoginXMLPath = TVSUInsallDir + "tmpTVSUUpdateTask_Login.xml";

		private static string tempWeeklyXMLPath = TVSUInsallDir + "tmpTVSUUpdateTask_Weekly.xml";

		private static string tempUserLogOnXMLPath = TVSUInsallDir + "tmpTVSUUpdateTask_UserLogOn.xml";

		/// <summary>
		/// Serves as the Exec command of the main, weekly and logon tasks, and is also started
		/// directly by LaunchTvsuShim.
		/// </summary>
		private static string TVSUShimPath = TVSUInsallDir + "tvsuShim.exe";

		/// <summary>
		/// Path of this program, set as the action of the login-only task.
		/// </summary>
		private static string ConfigScheduledTaskPath = TVSUInsallDir + "ConfigScheduledTask.exe";

		/// <summary>
		/// These four fields only hold the parsed arguments before they are passed on as
		/// parameters; nothing else reads them.
		/// </summary>
		private static string strDate = string.Empty;

		private static string strTime = string.Empty;

		private static string strFrequency = string.Empty;

		private static string strParameter = string.Empty;

		/// <summary>
		/// Cache for GetAppDataFolder; an empty or null value means not yet computed.
		/// </summary>
		private static string appDataFoler = string.Empty;

		/// <summary>
		/// A full path to the system copy of schtasks.exe, so the search path and the current
		/// directory play no part.
		/// </summary>
		private static string strScheduleTaskExePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "schtasks.exe");

		/// <summary>
		/// Because every exception is caught here, the process ends normally even when a step
		/// fails, and callers cannot tell the outcome from the exit code.
		/// </summary>
		private static void Main(string[] args)
		{
			try
			{
				Execute(args);
			}
			catch (Exception)
			{
			}
		}

		private static void Execute(string[] args)
		{
			// With no arguments nothing happens. Missing positional arguments for CREATE or UPDATE
			// throw IndexOutOfRangeException, which Main swallows before any task is touched.
			if (args != null && args.Length >= 1)
			{
				// Matching uses ToUpper, so "create" and "Create" are accepted too.
				if (args[0].ToUpper() == "CREATE")
				{
					// CREATE expects, in order, a start time, a day-of-week number from 0 to 6 and
					// the action arguments.
					strTime = args[1];
					strDate = args[2];
					strParameter = args[3];
					// If the weekly step throws, the user logon task is not created either.
					CreateWeeklyScheduler(strTime, strDate, strParameter);
					CreateUserLogOnScheduleTask();
				}
				// These are separate if statements, so after CREATE or CREATELOGINTASK control
				// still reaches the else chain below, which matches nothing further.
				if (args[0].ToUpper() == "CREATELOGINTASK")
				{
					CreateLoginOnlyScheduleTask();
				}
				if (args[0].ToUpper() == "DELETELOGINTASK")
				{
					// The shim is started and not awaited, so the login task is deleted at once,
					// while the shim may still be running.
					LaunchTvsuShim();
					DeleteLoginOnlyScheduler();
				}
				else
				{
					if (args[0].ToUpper() == "DELETE")
					{
						DeleteScheduler();
						return;
					}
					if (args[0].ToUpper() == "DISABLE")
					{
						DisableScheduleTask();
						return;
					}
					if (args[0].ToUpper() == "ENABLE")
					{
						EnableScheduleTask();
						return;
					}
					if (args[0].ToUpper() == "UPDATE")
					{
						// UPDATE expects five arguments: time, day, frequency and action arguments
						// after the command word.
						strTime = args[1];
						strDate = args[2];
						strFrequency = args[3];
						strParameter = args[4];
						// Frequency "1" selects the monthly template, where the day is a day of
						// the month. Any other value selects the weekly template, where the day is
						// a day-of-week number. Both register under the same name,
						// TVT\TVSUUpdateTask.
						if (strFrequency == "1")
						{
							UpdateScheduler(strTime, strDate, strParameter);
						}
						else
						{
							UpdateWeeklyScheduler(strTime, strDate, strParameter);
						}
						CreateUserLogOnScheduleTask();
					}
				}
			}
		}

		private static void LaunchTvsuShim()
		{
			// The shim is launched only when its file validates as Trusted. Otherwise the method
			// returns without any error.
			Lenovo.CertificateValidation.TrustStatus trustStatus = Lenovo.CertificateValidation.FileValidator.GetTrustStatus(TVSUShimPath);
			if (trustStatus == Lenovo.CertificateValidation.TrustStatus.Trusted)
			{
				ProcessStartInfo startInfo = new ProcessStartInfo();
				Process process = new Process();
				startInfo.FileName = TVSUShimPath;
				startInfo.Arguments = "/CM -search C -action INSTALL -includerebootpackages 1,3,4,5 -noicon -noreboot -nolicense -defaultupdate -schtask";
				startInfo.CreateNoWindow = true;
				startInfo.UseShellExecute = false;
				process.StartInfo = startInfo;
				// The process is neither waited on nor closed; this program continues at once.
				process.Start();
			}
		}

		/// <summary>
		/// Registers the weekly schedule under TVT\TVSUUpdateTask, the same name the monthly path
		/// uses, and /F replaces any existing task of that name.
		/// </summary>
		private static void CreateWeeklyScheduler(string time, string date, string parameter)
		{
			UpdateWeeklyXMLWithParam(time, date, parameter);
			ProcessStartInfo startInfo = new ProcessStartInfo();
			Process process = new Process();
			startInfo.FileName = strScheduleTaskExePath;
			startInfo.Arguments = "/Create /TN \"TVT\\TVSUUpdateTask\" /XML \"" + tempWeeklyXMLPath + "\" /F";
			startInfo.CreateNoWindow = true;
			startInfo.UseShellExecute = false;
			process.StartInfo = startInfo;
			process.Start();
			// The schtasks exit code is never read, so a rejected XML file goes unnoticed.
			process.WaitForExit();
			process.Close();
		}

		/// <summary>
		/// The login task's action is this program, set by UpdateLoginXml; its trigger comes from
		/// the template unchanged.
		/// </summary>
		private static void CreateLoginOnlyScheduleTask()
		{
			UpdateLoginXml();
			ProcessStartInfo startInfo = new ProcessStartInfo();
			Process process = new Process();
			startInfo.FileName = strScheduleTaskExePath;
			// UpdateLoginXml swallows its own errors, so the registered file may be an unedited
			// template copy, a file left by an earlier run, or missing, in which case schtasks
			// fails silently.
			startInfo.Arguments = "/Create /TN \"TVT\\TVSUUpdateTask_Login\" /XML \"" + tempLoginXMLPath + "\" /F";
			startInfo.CreateNoWindow = true;
			startInfo.UseShellExecute = false;
			process.StartInfo = startInfo;
			process.Start();
			process.WaitForExit();
			process.Close();
		}

		/// <summary>
		/// Uses the same temp file as the main weekly path, with the next-weekday start that
		/// UpdateWeeklyXml computes.
		/// </summary>
		private static void CreateWeeklyScheduleTask()
		{
			UpdateWeeklyXml();
			ProcessStartInfo startInfo = new ProcessStartInfo();
			Process process = new Process();
			startInfo.FileName = strScheduleTaskExePath;
			startInfo.Arguments = "/Create /TN \"TVT\\TVSUUpdateTask_Weekly\" /XML \"" + tempWeeklyXMLPath + "\" /F";
			startInfo.CreateNoWindow = true;
			startInfo.UseShellExecute = false;
			process.StartInfo = startInfo;
			process.Start();
			process.WaitForExit();
			process.Close();
		}

		/// <summary>
		/// UpdateUserLogOnXml swallows errors, so as with the login task, whatever file sits at the
		/// temp path is registered.
		/// </summary>
		private static void CreateUserLogOnScheduleTask()
		{
			UpdateUserLogOnXml();
			ProcessStartInfo startInfo = new ProcessStartInfo();
			Process process = new Process();
			startInfo.FileName = strScheduleTaskExePath;
			startInfo.Arguments = "/Create /TN \"TVT\\TVSUUpdateTask_UserLogOn\" /XML \"" + tempUserLogOnXMLPath + "\" /F";
			startInfo.CreateNoWindow = true;
			startInfo.UseShellExecute = false;
			process.StartInfo = startInfo;
			process.Start();
			process.WaitForExit();
			process.Close();
		}

		/// <summary>
		/// Fills a fresh copy of the weekly template and leaves the shipped template unchanged. Any
		/// failure is passed on to Main, as in the monthly path, so no schtasks call follows.
		/// </summary>
		private static void UpdateWeeklyXMLWithParam(string time, string date, string parameter)
		{
			try
			{
				File.Copy(XMLWeeklyPath, tempWeeklyXMLPath, true);
				if (File.Exists(tempWeeklyXMLPath))
				{
					XmlDocument xmlDocument = new XmlDocument();
					xmlDocument.Load(tempWeeklyXMLPath);
					XmlElement documentElement = xmlDocument.DocumentElement;
					XmlNodeList childNodes = documentElement.ChildNodes;
					// Removes any direct child of the root element named Signature, so the saved
					// copy carries no such element.
					foreach (XmlNode item in childNodes)
					{
						if (item.Name == "Signature")
						{
							item.ParentNode.RemoveChild(item);
						}
					}
					// The template's elements are in the task namespace, so the XPath queries need
					// this prefix; unprefixed names would match nothing and SelectSingleNode would
					// return null.
					XmlNamespaceManager xmlNamespaceManager = new XmlNamespaceManager(xmlDocument.NameTable);
					xmlNamespaceManager.AddNamespace("ns", "http://schemas.microsoft.com/windows/2004/02/mit/task");
					DayOfWeek dayOfWeek = DayOfWeek.Monday;
					// A non-numeric day makes Convert.ToInt32 throw, which abandons the whole
					// command. A number outside 0 to 6 is replaced by Random.Next(1, 5), which
					// gives 1 to 4, that is Monday to Thursday and never Friday.
					if (Convert.ToInt32(date) > 6 || Convert.ToInt32(date) < 0)
					{
						Random random = new Random();
						dayOfWeek = (DayOfWeek)random.Next(1, 5);
					}
					else
					{
						// DayOfWeek counts from Sunday as 0, so "0" gives Sunday and "3" gives
						// Wednesday.
						dayOfWeek = (DayOfWeek)Convert.ToInt32(date);
					}
					// The time string is written verbatim, without validation, to both the
					// registration date and the trigger start.
					documentElement.SelectSingleNode("//ns:Task//ns:RegistrationInfo//ns:Date", xmlNamespaceManager).InnerText = time;
					documentElement.SelectSingleNode("//ns:Task//ns:Triggers//ns:CalendarTrigger//ns:StartBoundary", xmlNamespaceManager).InnerText = time;
					// Takes the first child of ScheduleByWeek, clears all its children and
					// attributes, and adds one day element. For a day value of 3 the task then
					// runs only on Wednesday each week.
					XmlNode xmlNode = documentElement.SelectSingleNode("//ns:Task//ns:Triggers//ns:CalendarTrigger//ns:ScheduleByWeek", xmlNamespaceManager).FirstChild;
					XmlElement newChild = xmlDocument.CreateElement(dayOfWeek.ToString(), "http://schemas.microsoft.com/windows/2004/02/mit/task");
					xmlNode.RemoveAll();
					xmlNode.AppendChild(newChild);
					// The path is wrapped in quotes so that spaces in the install directory
					// survive.
					documentElement.SelectSingleNode("//ns:Task//ns:Actions//ns:Exec//ns:Command", xmlNamespaceManager).InnerText = "\"" + TVSUShimPath + "\"";
					documentElement.SelectSingleNode("//ns:Task//ns:Actions//ns:Exec//ns:Arguments", xmlNamespaceManager).InnerText = parameter;
					xmlDocument.Save(tempWeeklyXMLPath);
				}
			}
			catch (Exception)
			{
				// Rethrows so that CreateWeeklyScheduler or UpdateWeeklyScheduler stops before
				// calling schtasks.
				throw;
			}
		}

		private static void UpdateLoginXml()
		{
			try
			{
				// Any failure here, such as a missing template or node, is swallowed by the empty
				// catch below.
				File.Copy(XMLLoginPath, tempLoginXMLPath, true);
				if (File.Exists(tempLoginXMLPath))
				{
					XmlDocument xmlDocument = new XmlDocument();
					xmlDocument.Load(tempLoginXMLPath);
					XmlElement documentElement = xmlDocument.DocumentElement;
					XmlNodeList childNodes = documentElement.ChildNodes;
					foreach (XmlNode item in childNodes)
					{
						if (item.Name == "Signature")
						{
							item.ParentNode.RemoveChild(item);
						}
					}
					XmlNamespaceManager xmlNamespaceManager = new XmlNamespaceManager(xmlDocument.NameTable);
					xmlNamespaceManager.AddNamespace("ns", "http://schemas.microsoft.com/windows/2004/02/mit/task");
					DateTime now = DateTime.Now;
					// The "s" format gives local time as yyyy-MM-ddTHH:mm:ss with no offset.
					documentElement.SelectSingleNode("//ns:Task//ns:RegistrationInfo//ns:Date", xmlNamespaceManager).InnerText = now.ToString("s");
					documentElement.SelectSingleNode("//ns:Task//ns:Actions//ns:Exec//ns:Command", xmlNamespaceManager).InnerText = "\"" + ConfigScheduledTaskPath + "\"";
					xmlDocument.Save(tempLoginXMLPath);
				}
			}
			catch (Exception)
			{
			}
		}

		private static void UpdateWeeklyXml()
		{
			try
			{
				File.Copy(XMLWeeklyPath, tempWeeklyXMLPath, true);
				if (File.Exists(tempWeeklyXMLPath))
				{
					XmlDocument xmlDocument = new XmlDocument();
					xmlDocument.Load(tempWeeklyXMLPath);
					XmlElement documentElement = xmlDocument.DocumentElement;
					XmlNodeList childNodes = documentElement.ChildNodes;
					foreach (XmlNode item in childNodes)
					{
						if (item.Name == "Signature")
						{
							item.ParentNode.RemoveChild(item);
						}
					}
					XmlNamespaceManager xmlNamespaceManager = new XmlNamespaceManager(xmlDocument.NameTable);
					xmlNamespaceManager.AddNamespace("ns", "http://schemas.microsoft.com/windows/2004/02/mit/task");
					DateTime now = DateTime.Now;
					// Picks the next weekday after today. From Friday the code adds 3 days to
					// reach Monday, from Saturday it adds 2, and any other day adds 1. Sunday
					// falls to the default case, so Sunday plus 1 gives Monday, and Saturday plus
					// 1 is never reached.
					DayOfWeek dayOfWeek = now.DayOfWeek;
					int daysToAdd = 1;
					DayOfWeek startDay = dayOfWeek;
					switch (dayOfWeek)
					{
					case DayOfWeek.Friday:
						daysToAdd = 3;
						startDay = DayOfWeek.Monday;
						break;
					case DayOfWeek.Saturday:
						daysToAdd = 2;
						startDay = DayOfWeek.Monday;
						break;
					default:
						startDay = dayOfWeek + 1;
						break;
					}
					Random random = new Random();
					// Random.Next(9, 18) returns an hour from 9 to 17 inclusive.
					int hour = random.Next(9, 18);
					// Minute and second are kept from now. For example, on Thursday at 20:40:15
					// with hour 13, the start is Friday 13:40:15 and the trigger day is Friday.
					DateTime startDate = new DateTime(now.Year, now.Month, now.Day, hour, now.Minute, now.Second);
					startDate = startDate.AddDays(daysToAdd);
					// The end boundary is 28 days after the start, so the trigger fires on at most
					// four weekly occurrences.
					DateTime endDate = startDate.AddDays(28);
					documentElement.SelectSingleNode("//ns:Task//ns:RegistrationInfo//ns:Date", xmlNamespaceManager).InnerText = startDate.ToString("s");
					documentElement.SelectSingleNode("//ns:Task//ns:Triggers//ns:CalendarTrigger//ns:StartBoundary", xmlNamespaceManager).InnerText = startDate.ToString("s");
					documentElement.SelectSingleNode("//ns:Task//ns:Triggers//ns:CalendarTrigger//ns:EndBoundary", xmlNamespaceManager).InnerText = endDate.ToString("s");
					XmlNode xmlNode = documentElement.SelectSingleNode("//ns:Task//ns:Triggers//ns:CalendarTrigger//ns:ScheduleByWeek", xmlNamespaceManager).FirstChild;
					XmlElement newChild = xmlDocument.CreateElement(startDay.ToString(), "http://schemas.microsoft.com/windows/2004/02/mit/task");
					xmlNode.RemoveAll();
					xmlNode.AppendChild(newChild);
					documentElement.SelectSingleNode("//ns:Task//ns:Actions//ns:Exec//ns:Command", xmlNamespaceManager).InnerText = "\"" + TVSUShimPath + "\"";
					xmlDocument.Save(tempWeeklyXMLPath);
				}
			}
			catch (Exception)
			{
			}
		}

		private static void UpdateUserLogOnXml()
		{
			try
			{
				// Same copy, strip, fill and save steps as the login file, but with the shim as
				// the command; errors are swallowed as well.
				File.Copy(XMLUserLogOnPath, tempUserLogOnXMLPath, true);
				if (File.Exists(tempUserLogOnXMLPath))
				{
					XmlDocument xmlDocument = new XmlDocument();
					xmlDocument.Load(tempUserLogOnXMLPath);
					XmlElement documentElement = xmlDocument.DocumentElement;
					XmlNodeList childNodes = documentElement.ChildNodes;
					foreach (XmlNode item in childNodes)
					{
						if (item.Name == "Signature")
						{
							item.ParentNode.RemoveChild(item);
						}
					}
					XmlNamespaceManager xmlNamespaceManager = new XmlNamespaceManager(xmlDocument.NameTable);
					xmlNamespaceManager.AddNamespace("ns", "http://schemas.microsoft.com/windows/2004/02/mit/task");
					DateTime now = DateTime.Now;
					documentElement.SelectSingleNode("//ns:Task//ns:RegistrationInfo//ns:Date", xmlNamespaceManager).InnerText = now.ToString("s");
					documentElement.SelectSingleNode("//ns:Task//ns:Actions//ns:Exec//ns:Command", xmlNamespaceManager).InnerText = "\"" + TVSUShimPath + "\"";
					xmlDocument.Save(tempUserLogOnXMLPath);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// The monthly counterpart of CreateWeeklyScheduler. UpdateXML has no catch, so a template
		/// failure stops this method before schtasks runs.
		/// </summary>
		private static void CreateScheduler(string time, string date, string parameter)
		{
			UpdateXML(time, date, parameter);
			ProcessStartInfo startInfo = new ProcessStartInfo();
			Process process = new Process();
			startInfo.FileName = strScheduleTaskExePath;
			startInfo.Arguments = "/Create /TN \"TVT\\TVSUUpdateTask\" /XML \"" + tempXMLPath + "\" /F";
			startInfo.CreateNoWindow = true;
			startInfo.UseShellExecute = false;
			process.StartInfo = startInfo;
			process.Start();
			process.WaitForExit();
			process.Close();
		}

		/// <summary>
		/// Deletes the main task and then recreates it from the weekly temp file. A missing task
		/// only makes the delete exit nonzero, and that exit code is not checked.
		/// </summary>
		private static void UpdateWeeklyScheduler(string time, string date, string parameter)
		{
			UpdateWeeklyXMLWithParam(time, date, parameter);
			ProcessStartInfo startInfo = new ProcessStartInfo();
			Process process = new Process();
			startInfo.FileName = strScheduleTaskExePath;
			startInfo.Arguments = "/delete /tn \"TVT\\TVSUUpdateTask\" /f";
			startInfo.CreateNoWindow = true;
			startInfo.UseShellExecute = false;
			process.StartInfo = startInfo;
			process.Start();
			process.WaitForExit();
			process.Close();
			// The same startInfo and Process objects are reused for the second schtasks run after
			// Close.
			startInfo.FileName = strScheduleTaskExePath;
			startInfo.Arguments = "/Create /TN \"TVT\\TVSUUpdateTask\" /XML \"" + tempWeeklyXMLPath + "\" /F";
			startInfo.CreateNoWindow = true;
			startInfo.UseShellExecute = false;
			process.StartInfo = startInfo;
			process.Start();
			process.WaitForExit();
			process.Close();
		}

		/// <summary>
		/// Same delete-then-create sequence as UpdateWeeklyScheduler, but built from the monthly
		/// temp file.
		/// </summary>
		private static void UpdateScheduler(string time, string date, string parameter)
		{
			UpdateXML(time, date, parameter);
			ProcessStartInfo startInfo = new ProcessStartInfo();
			Process process = new Process();
			startInfo.FileName = strScheduleTaskExePath;
			startInfo.Arguments = "/delete /tn \"TVT\\TVSUUpdateTask\" /f";
			startInfo.CreateNoWindow = true;
			startInfo.UseShellExecute = false;
			process.StartInfo = startInfo;
			process.Start();
			process.WaitForExit();
			process.Close();
			startInfo.FileName = strScheduleTaskExePath;
			startInfo.Arguments = "/Create /TN \"TVT\\TVSUUpdateTask\" /XML \"" + tempXMLPath + "\" /F";
			startInfo.CreateNoWindow = true;
			startInfo.UseShellExecute = false;
			process.StartInfo = startInfo;
			process.Start();
			process.WaitForExit();
			process.Close();
		}

		/// <summary>
		/// Removes all four tasks one after another. Exit codes are ignored, so a task that does
		/// not exist does not stop the deletes that follow.
		/// </summary>
		private static void DeleteScheduler()
		{
			ProcessStartInfo startInfo = new ProcessStartInfo();
			Process process = new Process();
			startInfo.FileName = strScheduleTaskExePath;
			startInfo.Arguments = "/delete /tn \"TVT\\TVSUUpdateTask\" /f";
			startInfo.CreateNoWindow = true;
			startInfo.UseShellExecute = false;
			process.StartInfo = startInfo;
			process.Start();
			process.WaitForExit();
			process.Close();
			process = new Process();
			startInfo.FileName = strScheduleTaskExePath;
			startInfo.Arguments = "/delete /tn \"TVT\\TVSUUpdateTask_Login\" /f";
			startInfo.CreateNoWindow = true;
			startInfo.UseShellExecute = false;
			process.StartInfo = startInfo;
			process.Start();
			process.WaitForExit();
			process.Close();
			process = new Process();
			startInfo.FileName = strScheduleTaskExePath;
			startInfo.Arguments = "/delete /tn \"TVT\\TVSUUpdateTask_Weekly\" /f";
			startInfo.CreateNoWindow = true;
			startInfo.UseShellExecute = false;
			process.StartInfo = startInfo;
			process.Start();
			process.WaitForExit();
			process.Close();
			process = new Process();
			startInfo.FileName = strScheduleTaskExePath;
			startInfo.Arguments = "/delete /tn \"TVT\\TVSUUpdateTask_UserLogOn\" /f";
			startInfo.CreateNoWindow = true;
			startInfo.UseShellExecute = false;
			process.StartInfo = startInfo;
			process.Start();
			process.WaitForExit();
			process.Close();
		}

		/// <summary>
		/// Only the main task is disabled; the login, weekly and logon tasks are left as they are.
		/// </summary>
		private static void DisableScheduleTask()
		{
			ProcessStartInfo startInfo = new ProcessStartInfo();
			Process process = new Process();
			startInfo.FileName = strScheduleTaskExePath;
			startInfo.Arguments = "/change /tn \"TVT\\TVSUUpdateTask\" /disable";
			startInfo.CreateNoWindow = true;
			startInfo.UseShellExecute = false;
			process.StartInfo = startInfo;
			process.Start();
			process.WaitForExit();
			process.Close();
		}

		/// <summary>
		/// Re-enables only the main task, mirroring DisableScheduleTask.
		/// </summary>
		private static void EnableScheduleTask()
		{
			ProcessStartInfo startInfo = new ProcessStartInfo();
			Process process = new Process();
			startInfo.FileName = strScheduleTaskExePath;
			startInfo.Arguments = "/change /tn \"TVT\\TVSUUpdateTask\" /enable";
			startInfo.CreateNoWindow = true;
			startInfo.UseShellExecute = false;
			process.StartInfo = startInfo;
			process.Start();
			process.WaitForExit();
			process.Close();
		}

		private static void DeleteLoginOnlyScheduler()
		{
			ProcessStartInfo startInfo = new ProcessStartInfo();
			Process process = new Process();
			startInfo.FileName = strScheduleTaskExePath;
			startInfo.Arguments = "/delete /tn \"TVT\\TVSUUpdateTask_Login\" /f";
			startInfo.CreateNoWindow = true;
			startInfo.UseShellExecute = false;
			process.StartInfo = startInfo;
			process.Start();
			process.WaitForExit();
			process.Close();
		}

		/// <summary>
		/// There is no try block, so a missing template or node propagates to the caller.
		/// </summary>
		private static void UpdateXML(string time, string date, string parameter)
		{
			File.Copy(XMLPath, tempXMLPath, true);
			if (File.Exists(tempXMLPath))
			{
				XmlDocument xmlDocument = new XmlDocument();
				xmlDocument.Load(tempXMLPath);
				XmlElement documentElement = xmlDocument.DocumentElement;
				XmlNodeList childNodes = documentElement.ChildNodes;
				foreach (XmlNode item in childNodes)
				{
					if (item.Name == "Signature")
					{
						item.ParentNode.RemoveChild(item);
					}
				}
				XmlNamespaceManager xmlNamespaceManager = new XmlNamespaceManager(xmlDocument.NameTable);
				xmlNamespaceManager.AddNamespace("ns", "http://schemas.microsoft.com/windows/2004/02/mit/task");
				documentElement.SelectSingleNode("//ns:Task//ns:RegistrationInfo//ns:Date", xmlNamespaceManager).InnerText = time;
				documentElement.SelectSingleNode("//ns:Task//ns:Triggers//ns:CalendarTrigger//ns:StartBoundary", xmlNamespaceManager).InnerText = time;
				// The day is written as given, for example "15" for the fifteenth of each month,
				// with no range check.
				documentElement.SelectSingleNode("//ns:Task//ns:Triggers//ns:CalendarTrigger//ns:ScheduleByMonth//ns:DaysOfMonth//ns:Day", xmlNamespaceManager).InnerText = date;
				documentElement.SelectSingleNode("//ns:Task//ns:Actions//ns:Exec//ns:Command", xmlNamespaceManager).InnerText = "\"" + TVSUShimPath + "\"";
				documentElement.SelectSingleNode("//ns:Task//ns:Actions//ns:Exec//ns:Arguments", xmlNamespaceManager).InnerText = parameter;
				xmlDocument.Save(tempXMLPath);
			}
		}

		/// <summary>
		/// Computes the folder once and then returns the cached value on later calls.
		/// </summary>
		private static string GetAppDataFolder()
		{
			if (appDataFoler != null && appDataFoler != string.Empty)
			{
				return appDataFoler;
			}
			// Combines the ALLUSERSPROFILE variable with a fixed relative subfolder; Path.Combine
			// throws if the variable is not set.
			appDataFoler = Path.Combine(Environment.GetEnvironmentVariable("ALLUSERSPROFILE"), "Lenovo\\SystemUpdate\\sessionSE\\");
			if (appDataFoler != string.Empty)
			{
				return appDataFoler;
			}
			appDataFoler = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Lenovo\\SystemUpdate\\sessionSE\\");
			return appDataFoler;
		}
	}
}

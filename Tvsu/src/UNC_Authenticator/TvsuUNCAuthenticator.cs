/*
 * Adapts the shared UNCAuthenticator to IUncAuthenticator. The first Connect call builds one
 * connector and configures it with the localized dialog strings, the attempt limit, the logger and
 * the install directory. Every call then points that connector at the requested share and
 * connects. Connection errors are logged and rethrown, while Disconnect only logs most errors.
 * WindowsCommandExecutor is handed to the connector so that its commands run through
 * WindowsServiceInstaller from the install directory.
 */
using System;
using System.IO;

using Tvt.UNC_Authenticator;
using Tvt.Util.Log;

using Tvsu.Environment;
using Tvsu.Util.Log;
using Tvsu.Sdk.Exceptions;
using Tvsu.Nls;
using Microsoft.Win32;
using Tvsu.Engine;
using Common.tvt_util;

namespace Tvsu.UNC_Authenticator
{
    /// <summary>
	/// Summary description for TvsuUNCAuthenticator.
	/// </summary>
	public class TvsuUNCAuthenticator : IUncAuthenticator
	{

		/// <summary>
		/// The UNC
		/// </summary>
		private UNCAuthenticator connector;

        private String appName = "TVSUAPPLICATION";

		/// <summary>
		/// Stays 3 when the constructor cannot parse the configured value; it reaches the connector
		/// only when the connector is first built.
		/// </summary>
		private Int32 maxAttempts = 3;

		private TvsuLogger logger = TvsuLogger.Instance;

		#region UNC_DIALOG_SENTENCES

		/// <summary>
		/// Field initializers run before the constructor body, so every dialog string is read from
		/// NlsResources when this object is created, not when a dialog appears.
		/// </summary>
		private string DIALOG_TITLE = NlsResources.Instance.TranslatedStrings["UNC_DIALOG_TITLE"];
    	
		// Dialog strings

		private string DIALOG_HEADING = NlsResources.Instance.TranslatedStrings["UNC_DIALOG_HEADING"];
		private string DIALOG_USER = NlsResources.Instance.TranslatedStrings["DIALOG_USER"];
		private string DIALOG_PASSWORD = NlsResources.Instance.TranslatedStrings["DIALOG_PSSWORD"];
        private string DIALOG_SAVE_PASSWORD = NlsResources.Instance.TranslatedStrings["DIALOG_SAVE_PSSWORD"];
		private string DIALOG_OK = NlsResources.Instance.TranslatedStrings.GetString( "OK_TEXT" );
		private string DIALOG_CANCEL = NlsResources.Instance.TranslatedStrings.GetString( "CANCEL_TEXT" );
		#endregion

		public TvsuUNCAuthenticator()
		{
			try
			{
                // Int32.Parse throws on null, empty or non-numeric text, or a value outside
                // Int32's range; the catch then falls back to 3.
                maxAttempts = Int32.Parse(EnvironmentManager.Instance.UNCMaxAttempts);
			}
			catch(Exception)
			{
				// Default=3
				maxAttempts = 3;
				logger.Logger.Log(Level.WARNING,"Error ocurred reading from Environment Manager property HttpsPackageRetryLimit");
			}
		}


		/// <summary>
		/// Establishes a conection with the requested shared resource
		/// </summary>
		/// <param name="shareName">Share Name of the resource to connect. The resource part of UNC Path.</param>
		/// <exception cref="Tvt.UNC_Authenticator.ConnectionFailureException"></exception>
		/// <exception cref="Tvt.UNC_Authenticator.MaxAttemptException"></exception>
		/// <exception cref="Tvt.UNC_Authenticator.NullReferenceApplicationIDException"></exception>
		/// <exception cref="Tvt.UNC_Authenticator.NullReferenceShareNameException"></exception>
		public void Connect( String shareName )
		{

            // A null shareName makes this Equals call throw NullReferenceException, so only the
            // empty string takes the ConnectionFailureException branch.
            if (shareName.Equals(""))
            {
                logger.Logger.Log(Level.SEVERE, "Share name can not be empty");
                throw new ConnectionFailureException("Share name can not be empty");
            }

			// Connect only once
			if ( this.connector == null )
			{
				// InvokeStyle is read only while the connector is first built, so a later change
				// to it does not affect later Connect calls.
				bool showDialog = false;

				// Check to see if we must show the UNC dialog
				if ( String.Compare( EnvironmentManager.Instance.InvokeStyle, "MANUAL", true ) == 0 )
				{
                    showDialog = true;
				}

				// Erly create connector
                connector = new UNCAuthenticator(appName, shareName);

				WindowsCommandExecutor wce = new WindowsCommandExecutor();

				connector.CommandExecutor = wce;
				// Set the UNC Authenticator parameters
				connector.ShowDialog			= showDialog;
				connector.MaxFail				= maxAttempts;
				
				connector.DialogTitle			= DIALOG_TITLE;
				connector.DialogHeading			= DIALOG_HEADING;
				connector.DialogUser			= DIALOG_USER;
				connector.DialogPassword		= DIALOG_PASSWORD;
                connector.DialogSavePassword = DIALOG_SAVE_PASSWORD;
				connector.DialogOk				= DIALOG_OK;
				connector.DialogCancel			= DIALOG_CANCEL;

				connector.Logger				= logger.Logger;
				connector.InstallDirectory		= EnvironmentManager.InstallDirectory;

			}
			try
			{
				// ShareName is set on every call, so the reused connector can be pointed at a
				// share other than the one it was built with.
				connector.ShareName				= shareName;

				// Connect to the share
				connector.Connect();
			}
			catch(ConnectionFailureException cfe)
			{
				logger.Logger.Log(Level.SEVERE,"User Cancel the connection, or an error ocurred on the net");
				throw cfe;
			}
			catch(MaxAttemptException mae)
			{
				logger.Logger.Log(Level.INFO,"Maximum number of connection failure has been reach");
				throw mae;
			}
			catch(NullReferenceApplicationIDException nrae)
			{
				logger.Logger.Log(Level.SEVERE,"Application ID can not be null");
				throw nrae;
			}
			catch(NullReferenceShareNameException nrsne)
			{
				logger.Logger.Log(Level.SEVERE,"Share name can not be null");
				throw nrsne;
			}
			catch(Exception exception)
			{
				logger.Logger.Log(Level.SEVERE,String.Format("System error while connecting to {0}",shareName));
				throw exception;
			}
		}

		/// <summary>
		/// If Connect never ran, connector is null, and the resulting NullReferenceException falls
		/// into the general catch, where it is only logged. A ConnectionFailureException is
		/// replaced by a new one that has no message.
		/// </summary>
		void IUncAuthenticator.Disconnect()
		{
			try
			{			
				connector.Disconnect();
			}
			catch(ConnectionFailureException)
			{
				throw new ConnectionFailureException();
			}
			catch(Exception)
			{
				logger.Logger.Log(Level.WARNING, "Error disconnecting from Local Repository");
			}
		}

	}

	/// <summary>
	/// The implementation of IWindowsServiceCommandExecutor
	/// </summary>
	public class WindowsCommandExecutor : IWindowsServiceCommandExecutor
	{
		public Int32 ExecuteCommand(String cmd, String args)
		{
            // This value is returned when WindowsServiceInstaller.ExecuteCommand throws, because
            // that exception is swallowed; otherwise the command's own exit code is returned.
            Int32 exitCode = -1111;
			try 
			{
                exitCode = WindowsServiceInstaller.ExecuteCommand(EnvironmentManager.InstallDirectory, cmd, args);
			}
            catch (Exception) 
			{				
				;
			}

            return exitCode;
		}
	}
}

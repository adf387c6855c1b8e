/*
 * Authenticates a store user in one of two ways. With the LiveCall machine setting on, it sends a
 * message carrying a TripleDES-encrypted password through the kiosk services proxy. With it off,
 * it simulates an answer from the Users setting after a random delay. Both paths run on a
 * thread-pool worker, fill a RemoteServiceResult, and queue completeCallback through the callback
 * service, so Authenticate returns before any result exists. m_working counts in-flight calls and
 * is always decremented in a finally, which lets CanSwitch report whether a call is still running.
 * The configuration properties read and write the machine settings store on every access, under
 * "Remote Services\Authentication Services".
 */
using Brarito.Core;
using Brarito.KioskEngine.ComponentModel;
using Brarito.KioskServices.Proxy.ComponentModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Brarito.KioskServices.Proxy
{
  internal class AuthenticationServicesProxy : IAuthenticationServices
  {
    /// <summary>
    /// Count of authentication calls in progress across worker threads; it is changed only through
    /// Interlocked so concurrent calls do not lose updates.
    /// </summary>
    private int m_working;
    /// <summary>
    /// Key and initialization vector passed to the TripleDES encryptor in Encrypt; Guid.ToByteArray
    /// yields 16 bytes for each.
    /// </summary>
    private static readonly byte[] m_keyValue = new Guid("{11111111-2222-3333-4444-555555555555}").ToByteArray();
    private static readonly byte[] m_initialVector = new Guid("{66666666-7777-8888-9999-AAAAAAAAAAAA}").ToByteArray();

    public static AuthenticationServicesProxy Instance
    {
      get
      {
        // The constructor is private, so callers reach the proxy through this shared instance.
        return Singleton<AuthenticationServicesProxy>.Instance;
      }
    }

    public bool CanSwitch()
    {
      // True only when neither a live nor a simulated call is between its increment and decrement
      // of m_working.
      return this.m_working == 0;
    }

    public void Reset()
    {
    }

    public void Authenticate(string storeNumber, string userName, string password, bool useLdapAuthentication, RemoteServiceCallback completeCallback)
    {
      // LiveCall is read from the settings store on each call, so toggling the setting affects the
      // next authentication.
      if (this.LiveCall)
        this.PerformLiveCall(storeNumber, userName, password, useLdapAuthentication, completeCallback);
      else
        this.SimulateCall(storeNumber, userName, password, useLdapAuthentication, completeCallback);
    }

    public bool LiveCall
    {
      get
      {
        // Defaults to false, so authentication is simulated unless the setting is explicitly
        // enabled.
        return ServiceLocator.Instance.GetService<IMachineSettingsStore>().GetValue("Remote Services\\Authentication Services", "LiveCall", false);
      }
      set
      {
        ServiceLocator.Instance.GetService<IMachineSettingsStore>().SetValue("Remote Services\\Authentication Services", "LiveCall", value);
      }
    }

    public string[] Users
    {
      get
      {
        // Each entry has the form "name|response" and is parsed by GetUserResponse; the default is
        // an empty array, under which every simulated login fails.
        return ServiceLocator.Instance.GetService<IMachineSettingsStore>().GetValue("Remote Services\\Authentication Services", "Users", new string[0]);
      }
      set
      {
        ServiceLocator.Instance.GetService<IMachineSettingsStore>().SetValue("Remote Services\\Authentication Services", "Users", value);
      }
    }

    public bool SimulateServerBusyError
    {
      get
      {
        return ServiceLocator.Instance.GetService<IMachineSettingsStore>().GetValue("Remote Services\\Authentication Services", "SimulateServerBusyFailure", false);
      }
      set
      {
        ServiceLocator.Instance.GetService<IMachineSettingsStore>().SetValue("Remote Services\\Authentication Services", "SimulateServerBusyFailure", value);
      }
    }

    public bool EnableLocalAccountCaching
    {
      get
      {
        // Unlike the other flags, this one defaults to true.
        return ServiceLocator.Instance.GetService<IMachineSettingsStore>().GetValue("Remote Services\\Authentication Services", "EnableLocalAccountCaching", true);
      }
      set
      {
        ServiceLocator.Instance.GetService<IMachineSettingsStore>().SetValue("Remote Services\\Authentication Services", "EnableLocalAccountCaching", value);
      }
    }

    public bool SimulateCommunicationsFailure
    {
      get
      {
        return ServiceLocator.Instance.GetService<IMachineSettingsStore>().GetValue("Remote Services\\Authentication Services", "SimulateCommunicationFailure", false);
      }
      set
      {
        ServiceLocator.Instance.GetService<IMachineSettingsStore>().SetValue("Remote Services\\Authentication Services", "SimulateCommunicationFailure", value);
      }
    }

    private AuthenticationServicesProxy()
    {
    }

    private void PerformLiveCall(string storeNumber, string userName, string password, bool useLdapAuthentication, RemoteServiceCallback completeCallback)
    {
      ThreadPool.QueueUserWorkItem(o =>
      {
        RemoteServiceResult result = new RemoteServiceResult();
        // Assumed online until the response or an exception says otherwise.
        result.Properties["is_online"] = true;
        using (ExecutionTimer executionTimer = new ExecutionTimer())
        {
          try
          {
            // The increment is paired with the decrement in the innermost finally, so the count is
            // restored even if logging or enqueuing the callback throws.
            Interlocked.Increment(ref this.m_working);
            LogHelper.Instance.Log("Live call to remote IAuthenticationServices.Authenticate, URL: {0}", KioskServicesProxy.Instance.Url);
            if (!StoreServicesProxy.Instance.IsStandAlone)
            {
              IMacroService macroService = ServiceLocator.Instance.GetService<IMacroService>();
              // int.Parse throws FormatException for a non-numeric store number; the catch below
              // then reports Error and offline.
              IDictionary<string, object> data = KioskServicesProxy.Instance.ExecuteMessage(new
              {
                Action = "Authenticate",
                CorrelationId = Guid.NewGuid(),
                StoreNumber = int.Parse(storeNumber),
                KioskVersion = macroService["EngineVersion"],
                ScriptVersion = macroService["ProductVersion"],
                UseLdapAuthentication = useLdapAuthentication,
                Password = AuthenticationServicesProxy.Encrypt(password),
                UserName = userName
              });
              HealthServicesProxy.Instance.UpdateOnlineStatus(data);
              // Valid is only the starting value; failures without ExceptionRaised overwrite it
              // below.
              result.Properties["response"] = AuthenticationResponse.Valid.ToString();
              // The presence of an "ExceptionRaised" key in the response data marks the result
              // offline.
              result.Properties["is_online"] = !data.ContainsKey("ExceptionRaised");
              // Success needs the "Success" key to be present and true; a non-bool value makes the
              // cast throw into the catch.
              result.Success = data.ContainsKey("Success") && (bool) data["Success"];
              if (data.ContainsKey("ServerName"))
                result.Properties["server_name"] = data["ServerName"];
              // For an ordinary rejection, the first error's Code is mapped to an
              // AuthenticationResponse name through ResponseCodeAttribute. An unmapped code, a
              // missing list or an empty list all yield Error.
              if (!result.Success && !data.ContainsKey("ExceptionRaised"))
              {
                ArrayList errors = data.ContainsKey("Errors") ? data["Errors"] as ArrayList : null;
                if (errors != null && errors.Count > 0)
                {
                  Dictionary<string, object> error = errors[0] as Dictionary<string, object>;
                  if (error != null)
                  {
                    object fieldsForResponseCode = ResponseCodeAttribute.GetFieldsForResponseCode(typeof (AuthenticationResponse?), (string) error["Code"]);
                    result.Properties["response"] = (fieldsForResponseCode != null ? fieldsForResponseCode.ToString() : AuthenticationResponse.Error.ToString());
                  }
                }
                else
                  result.Properties["response"] = AuthenticationResponse.Error.ToString();
              }
            }
            else
            {
              LogHelper.Instance.Log("In stand alone mode, skipping call to authenticate.", LogEntryType.Debug);
              // In stand-alone mode no message is sent: LDAP requests report Valid, all others
              // AuthenticationFailed, and the result is marked offline.
              result.Properties["response"] = (!useLdapAuthentication ? AuthenticationResponse.AuthenticationFailed.ToString() : AuthenticationResponse.Valid.ToString());
              result.Properties["is_online"] = false;
            }
          }
          catch (Exception ex)
          {
            // Any exception on this worker becomes an Error response marked offline, so the
            // callback still receives a result.
            LogHelper.Instance.Log("An unhandled exception was raised in AuthenticationServicesProxy.Authenticate.", ex);
            result.Properties["response"] = AuthenticationResponse.Error.ToString();
            result.Properties["is_online"] = false;
          }
          finally
          {
            try
            {
              // Runs on every path, so the callback always gets the elapsed time and the
              // stand_alone flag.
              result.ExecutionTime = executionTimer.Elapsed;
              result.Properties["stand_alone"] = StoreServicesProxy.Instance.IsStandAlone;
              LogHelper.Instance.Log("IRemoteServiceResult: {0}", result);
              ICallbackService callbackService = ServiceLocator.Instance.GetService<ICallbackService>();
              if (callbackService != null)
              {
                callbackService.EnqueueCallback(new RemoteServiceCallbackEntry()
                {
                  Callback = completeCallback,
                  Result = result,
                  Message = "Invoking completeCallback from AuthenticationServicesProxy.Authenticate."
                });
              }
            }
            finally
            {
              Interlocked.Decrement(ref this.m_working);
            }
          }
        }
      });
    }

    private void SimulateCall(string storeNumber, string userName, string password, bool useLdapAuthentication, RemoteServiceCallback completeCallback)
    {
      ThreadPool.QueueUserWorkItem(o =>
      {
        LogHelper.Instance.Log("Simulating call to IAuthenticationServices.Authenticate.");
        LogHelper.Instance.LogTo("UserLoginLog", "Authentication Simulated (Live Call is disabled)");
        RemoteServiceResult remoteServiceResult = new RemoteServiceResult();
        using (ExecutionTimer executionTimer = new ExecutionTimer())
        {
          try
          {
            Interlocked.Increment(ref this.m_working);
            // Random.Next(1, 5) returns 1 to 4, giving a 1000 to 4000 ms wait; nothing signals the
            // event, so WaitOne just waits out the timeout.
            int delaySeconds = new Random().Next(1, 5);
            using AutoResetEvent autoResetEvent = new AutoResetEvent(false);
            autoResetEvent.WaitOne(delaySeconds * 1000);
            remoteServiceResult.Properties["store_number"] = storeNumber;
            // A simulated server-busy error takes precedence over a communications failure and
            // tells the caller to wait 15 minutes.
            if (this.SimulateServerBusyError)
            {
              remoteServiceResult.Success = false;
              remoteServiceResult.InnerInstructions.Add(new RemoteServiceProviderInstruction()
              {
                Type = InstructionType.WaitAbsolute,
                Parameters = {
                  ["wait_time"] = new TimeSpan(0, 0, 15, 0)
                }
              });
              remoteServiceResult.Properties["response"] = "Server Busy";
              remoteServiceResult.Properties["is_online"] = false;
            }
            else if (this.SimulateCommunicationsFailure)
            {
              // The communications-failure case asks the caller to wait until a ping succeeds.
              remoteServiceResult.Success = false;
              remoteServiceResult.InnerInstructions.Add(new RemoteServiceProviderInstruction()
              {
                Type = InstructionType.WaitForSuccessfulPing
              });
              remoteServiceResult.Properties["response"] = "Communications Failure";
              remoteServiceResult.Properties["is_online"] = false;
            }
            else
            {
              AuthenticationResponse response;
              // Success is true only when the configured response for this user is Valid.
              this.GetUserResponse(userName, out response);
              remoteServiceResult.Success = response == AuthenticationResponse.Valid;
              remoteServiceResult.Properties["response"] = response.ToString();
              remoteServiceResult.Properties["user_name"] = userName;
              remoteServiceResult.Properties["password"] = password;
              remoteServiceResult.Properties["use_ldap"] = useLdapAuthentication;
              remoteServiceResult.Properties["is_online"] = true;
            }
            // Set only if the try block completes; an exception leaves stand_alone absent from the
            // simulated result.
            remoteServiceResult.Properties["stand_alone"] = StoreServicesProxy.Instance.IsStandAlone;
          }
          catch (Exception ex)
          {
            LogHelper.Instance.Log("An unhandled exception was raised in AuthenticationServicesProxy.Authenticate.", ex);
            remoteServiceResult.Properties["response"] = AuthenticationResponse.Error.ToString();
            remoteServiceResult.Properties["is_online"] = false;
          }
          finally
          {
            try
            {
              remoteServiceResult.ExecutionTime = executionTimer.Elapsed;
              LogHelper.Instance.Log("IRemoteServiceResult: {0}", remoteServiceResult);
              ICallbackService callbackService = ServiceLocator.Instance.GetService<ICallbackService>();
              if (callbackService != null)
              {
                callbackService.EnqueueCallback(new RemoteServiceCallbackEntry()
                {
                  Callback = completeCallback,
                  Result = remoteServiceResult,
                  Message = "Invoking completeCallback from AuthenticationServicesProxy.Authenticate."
                });
              }
            }
            finally
            {
              Interlocked.Decrement(ref this.m_working);
            }
          }
        }
      });
    }

    /// <summary>
    /// The response starts as AuthenticationFailed and stays that way for a null list or an unknown
    /// user. Each entry is split at its last '|', and both parts must be non-empty. The name is
    /// compared case-insensitively and the first match wins. For example,
    /// "clerk|AuthenticationFailed" matches userName "CLERK", and "a|b|Valid" has the name "a|b".
    /// The text after the separator goes to ParseIgnoringCase with Valid as its second argument.
    /// </summary>
    private void GetUserResponse(string userName, out AuthenticationResponse response)
    {
      response = AuthenticationResponse.AuthenticationFailed;
      if (this.Users == null)
        return;
      foreach (string user in this.Users)
      {
        int separator = user.LastIndexOf('|');
        if (separator > 0 && separator < user.Length - 1 && string.Compare(user.Substring(0, separator), userName, true) == 0)
        {
          response = Enum<AuthenticationResponse>.ParseIgnoringCase(user.Substring(separator + 1), AuthenticationResponse.Valid);
          break;
        }
      }
    }

    private static string Encrypt(string data)
    {
      // Encoding.Default depends on the platform, so the same password can produce different bytes
      // on different runtimes; a null password throws ArgumentNullException here.
      byte[] bytes = Encoding.Default.GetBytes(data);
      using (TripleDESCryptoServiceProvider cryptoServiceProvider = new TripleDESCryptoServiceProvider())
      {
        using (ICryptoTransform cryptoTransform = cryptoServiceProvider.CreateEncryptor(AuthenticationServicesProxy.m_keyValue, AuthenticationServicesProxy.m_initialVector))
        {
          using (MemoryStream memoryStream = new MemoryStream())
          {
            CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Write);
            cryptoStream.Write(bytes, 0, bytes.Length);
            // FlushFinalBlock writes the last padded block into the memory stream. Without it,
            // ToArray would return incomplete ciphertext before the Base64 conversion.
            cryptoStream.FlushFinalBlock();
            return Convert.ToBase64String(memoryStream.ToArray());
          }
        }
      }
    }
  }
}

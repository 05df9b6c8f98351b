/*
 * Handlers for desktop authenticator MFA and enrollment responses, run with a Redux dispatcher and
 * a getter for the current AppState. bp sends the MFA response using the MFA data in the store,
 * always clears MFA state, and passes the server response to the URI handler only if sending
 * succeeded. bo steps through the enrollment response: a failed response clears enrollment state
 * and reports an error. A successful one is dispatched to the store and then finished by silent
 * completion, biometric completion, or completion in a web view. Any exception along that path
 * clears enrollment state and goes to HandleError.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using LanteLor;
using LanteLor.State.Actions;
using ObmeLia.Command;
using ObmeLia.DesktopAuthenticator.Models;

namespace LanteLor.State;

public partial class ActionCreator : IActionCreator
{
	private sealed class bp
	{
		public ActionCreator pm;

		public MfaResponse mfaResponse;

		internal async Task pn(Redux.Dispatcher reduxDispatch, Func<AppState> getState)
		{
			// The MFA data is taken from the store before the network call, so later store changes
			// do not affect what is sent.
			AuthenticatorMfaData mfaData = getState().PerformMfaState.MfaData;
			MfaResponse response;
			try
			{
				try
				{
					response = await pm._desktopAuthenticatorService.SendMfaResponse(mfaData, mfaResponse);
				}
				catch (Exception ex)
				{
					// Returning here means MfaCompletedCommand is never sent after a failure; the
					// finally block still runs once HandleError has finished.
					await pm.HandleError(reduxDispatch, ex, LanteLor.Apps.Client.b("", 15, "B70B243179Q4X86MUMLC39ZB0C92H3VD3B0RA78JVSKSXSA477NEDQ5QP5PW1"));
					return;
				}
			}
			finally
			{
				// Runs on success and failure alike. On success it clears MFA state before the
				// completion command; on failure it runs after HandleError.
				pm.DispatchToStore(reduxDispatch, new ClearMfaStateAction());
			}
			await pm._uriHandler.HandleCommand(new MfaCompletedCommand
			{
				Response = response
			});
		}
	}

	private sealed partial class br
	{
		public ActionCreator px;

		public PerformMfaCommand performMfaCommand;
	}

	private sealed partial class bn
	{
		internal partial struct bo : IAsyncStateMachine
		{
			/// <summary>
			/// pe records where to resume: -1 while running, 0 to 3 after an await inside the
			/// guarded block, 4 after the error handler's await, and -2 when finished.
			/// </summary>
			void IAsyncStateMachine.MoveNext()
			{
				int state = pe;
				bn closure = pg;
				try
				{
					if (state == 4)
					{
						TaskAwaiter handledAwaiter = pk;
						pk = default(TaskAwaiter);
						pe = state = -1;
						handledAwaiter.GetResult();
					}
					else
					{
						// Casting to uint turns -1 into 4294967295, so this block runs only on
						// first entry and not when resuming at 0 to 3.
						if ((uint)state > 3u)
						{
							ph = LanteLor.Apps.Client.b("", 15, "GHETL97DB4TSAZ5MRUYZAHMOBYYQHQ3IIEC8KSUSZZCJEGKLRN1");
							pj = 0;
						}
						try
						{
							TaskAwaiter completionAwaiter;
							TaskAwaiter<bool> commandAwaiter;
							switch (state)
							{
							case 0:
								completionAwaiter = pk;
								pk = default(TaskAwaiter);
								pe = state = -1;
								completionAwaiter.GetResult();
								break;
							case 1:
								commandAwaiter = pl;
								pl = default(TaskAwaiter<bool>);
								pe = state = -1;
								commandAwaiter.GetResult();
								// Resuming the biometrics branch: enrollment state is cleared only
								// after the command completes, as on the synchronous path below.
								closure.pc.DispatchToStore(reduxDispatch, new ClearEnrollmentStateAction());
								break;
							case 2:
								commandAwaiter = pl;
								pl = default(TaskAwaiter<bool>);
								pe = state = -1;
								commandAwaiter.GetResult();
								break;
							case 3:
								completionAwaiter = pk;
								pk = default(TaskAwaiter);
								pe = state = -1;
								completionAwaiter.GetResult();
								break;
							default:
							{
								if (!closure.enrollmentResponseData.Success)
								{
									closure.pc.DispatchToStore(reduxDispatch, new ClearEnrollmentStateAction());
									string message = LanteLor.Apps.Client.b("", 15, "GHETL97DB4TSAZ5MRUYZAHMOBYYQHQ3IIEC8KSUSZZCJEGKLRN1");
									// An exception thrown by this HandleError call is caught
									// below, so enrollment state is cleared and HandleError runs
									// again.
									completionAwaiter = closure.pc.HandleError(reduxDispatch, new Exception(message), ph).GetAwaiter();
									if (!completionAwaiter.IsCompleted)
									{
										pe = state = 3;
										pk = completionAwaiter;
										pf.AwaitUnsafeOnCompleted(ref completionAwaiter, ref this);
										return;
									}
									completionAwaiter.GetResult();
									break;
								}
								closure.pc.DispatchToStore(reduxDispatch, new EnrollAuthenticatorResponseAction(closure.enrollmentResponseData));
								// The `as` cast yields null for any other data type, and the throw
								// sends control to the shared error handling.
								AuthenticatorEnrollmentData enrollmentData = getState().EnrollAuthenticatorState.EnrollmentData as AuthenticatorEnrollmentData;
								if (enrollmentData == null)
								{
									throw new Exception(LanteLor.Apps.Client.b("", 15, "GHETL97DB4TSAZ5MRUYZAHMOBYYQHQ3IIEC8KSUSZZCJEGKLRN1"));
								}
								// Silent enrollment is checked first, so it wins even when
								// biometrics are also required.
								if (enrollmentData.IsSilentEnroll)
								{
									completionAwaiter = closure.pc.CompleteEnrollAuthenticator().Invoke(reduxDispatch, getState).GetAwaiter();
									if (!completionAwaiter.IsCompleted)
									{
										pe = state = 0;
										pk = completionAwaiter;
										pf.AwaitUnsafeOnCompleted(ref completionAwaiter, ref this);
										return;
									}
									completionAwaiter.GetResult();
								}
								else if (enrollmentData.BiometricsRequired)
								{
									// The command's boolean result is read but not used.
									commandAwaiter = closure.pc._uriHandler.HandleCommand(new CompleteEnrollAuthenticatorCommand(completeInWebViewScreen: false)).GetAwaiter();
									if (!commandAwaiter.IsCompleted)
									{
										pe = state = 1;
										pl = commandAwaiter;
										pf.AwaitUnsafeOnCompleted(ref commandAwaiter, ref this);
										return;
									}
									commandAwaiter.GetResult();
									closure.pc.DispatchToStore(reduxDispatch, new ClearEnrollmentStateAction());
								}
								else
								{
									commandAwaiter = closure.pc._uriHandler.HandleCommand(new CompleteEnrollAuthenticatorCommand(completeInWebViewScreen: true)).GetAwaiter();
									if (!commandAwaiter.IsCompleted)
									{
										pe = state = 2;
										pl = commandAwaiter;
										pf.AwaitUnsafeOnCompleted(ref commandAwaiter, ref this);
										return;
									}
									commandAwaiter.GetResult();
								}
								break;
							}
							}
						}
						catch (Exception caught)
						{
							// The exception is stored and flagged, so the error handler can run
							// and be awaited outside the catch.
							pi = caught;
							pj = 1;
						}
						if (pj == 1)
						{
							Exception error = (Exception)pi;
							closure.pc.DispatchToStore(reduxDispatch, new ClearEnrollmentStateAction());
							TaskAwaiter errorAwaiter = closure.pc.HandleError(reduxDispatch, error, ph).GetAwaiter();
							if (!errorAwaiter.IsCompleted)
							{
								pe = state = 4;
								pk = errorAwaiter;
								pf.AwaitUnsafeOnCompleted(ref errorAwaiter, ref this);
								return;
							}
							errorAwaiter.GetResult();
						}
					}
					// Drops the stored exception so it is not kept alive.
					pi = null;
				}
				catch (Exception ex)
				{
					// An exception thrown by the error handler itself faults the returned task.
					pe = -2;
					pf.SetException(ex);
					return;
				}
				pe = -2;
				pf.SetResult();
			}

			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
			{
				pf.SetStateMachine(stateMachine);
			}
		}
	}
}

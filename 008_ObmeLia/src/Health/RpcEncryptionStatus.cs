/*
 * Extends an encryption status with the outcome of an RPC attempt: a stored exception marks
 * failure, and IsSuccessful is true only while that exception is null.
 */
using System;

namespace ObmeLia.Health
{
	public class RpcEncryptionStatus : EncryptionStatus
	{
		public Boolean IsSuccessful { get { return Exception == null; } }
		public Exception Exception { get; private set; }

		public RpcEncryptionStatus(bool isEnabled, bool isSupported, Exception exception = null) : base(isEnabled, isSupported)
		{
			Exception = exception;
		}

		public bool Equals(RpcEncryptionStatus other)
		{
			// When other is null, each lifted comparison with null is false, so Equals returns
			// false; the exceptions themselves are never compared, only whether each side has one.
			return this.IsEnabled == other?.IsEnabled
				&& this.IsSupported == other?.IsSupported
				&& this.IsSuccessful == other?.IsSuccessful;
		}

		public override String ToString()
		{
			return $"IsEnabled: {IsEnabled}, IsSupported: {IsSupported}, IsSuccessful {IsSuccessful}";
		}

	}
}

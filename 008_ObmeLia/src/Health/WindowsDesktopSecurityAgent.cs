/*
 * Holds one security product described with Windows Security Center types: its display name,
 * providers, product state and signature status, plus an Agent built once in the constructor. The
 * internal setters can later change the raw fields, but Agent keeps the label and enabled flag
 * computed at construction. ToString joins both views for logging.
 */
using NLog;
using ObmeLia.Configuration;
using System;
using System.Linq;
using System.Collections.Generic;

namespace ObmeLia.Health
{
	public class WindowsDesktopSecurityAgent
	{
		private String displayName;
		private IEnumerable<WSC_SECURITY_PROVIDER> provider;
		private WSC_SECURITY_PROVIDER_PRODUCT_STATE productState;
		private WSC_SECURITY_SIGNATURE_STATUS signatureStatus;
		private readonly Agent agent;

		public String DisplayName
		{
			get
			{
				return displayName;
			}
			internal set
			{
				displayName = value;
			}
		}

		public IEnumerable<WSC_SECURITY_PROVIDER> Provider
		{
			get
			{
				return provider;
			}
			internal set
			{
				provider = value;
			}
		}

		public WSC_SECURITY_PROVIDER_PRODUCT_STATE ProductState
		{
			get
			{
				return productState;
			}
			internal set
			{
				productState = value;
			}
		}

		public WSC_SECURITY_SIGNATURE_STATUS SignatureStatus
		{
			get
			{
				return signatureStatus;
			}
			internal set
			{
				signatureStatus = value;
			}
		}

		/// <summary>
		/// Read-only and assigned only in the constructor, so later changes to DisplayName or
		/// ProductState do not reach it.
		/// </summary>
		public Agent Agent { get => agent; }

		public WindowsDesktopSecurityAgent(String displayName,
										   IEnumerable<WSC_SECURITY_PROVIDER> providers,
										   WSC_SECURITY_PROVIDER_PRODUCT_STATE productState,
										   WSC_SECURITY_SIGNATURE_STATUS signatureStatus,
										   String version,
										   String instanceGuid,
										   WindowsSecurityAgentDefinition securityAgentLabelMapping,
										   IEnumerable<SecurityAgentDefinitionVersion> definitions = null)
		{
			this.DisplayName = displayName;
			this.Provider = providers;
			this.ProductState = productState;
			this.SignatureStatus = signatureStatus;
			// The label is the mapping's ApiLabel, falling back to displayName when the mapping or
			// its ApiLabel is null. Enabled is true only for state On and false for any other
			// state.
			this.agent = new Agent(securityAgentLabelMapping?.ApiLabel ?? displayName,
				version,
				productState == WSC_SECURITY_PROVIDER_PRODUCT_STATE.On,
				instanceGuid,
				definitions);
		}

		public override String ToString()
		{
			// Version and instance GUID are read from Agent; Provider must be non-null here, or
			// Select throws.
			return $"{DisplayName}" +
				", Provider: [ " +
					$"{String.Join(",", this.Provider.Select(p => p.ToString()))}" +
				" ]" +
				$", Product State: {ProductState.ToString()}" +
				$", Signature Status: {SignatureStatus.ToString()}" +
				$", Version: {this.Agent.Version}" +
				$", Instance Guid: {this.Agent.InstanceGuid}";
		}
	}
}

/*
 * Installs a Windows service that runs under the LocalSystem account and starts automatically; the
 * constructor builds the process and service installer components and adds both to this
 * installer's collection.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;

[RunInstaller(true)]
public class AgentServiceInstaller : Installer
{
    private System.ComponentModel.IContainer components;
    private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller1;
    private System.ServiceProcess.ServiceInstaller serviceInstaller1;

    public AgentServiceInstaller()
    {
        InitializeComponent();
    }

    protected override void Dispose(bool disposing)
    {
        // components is never assigned in this class, so this null check is what keeps Dispose
        // from failing.
        if (disposing && (components != null))
        {
          components.Dispose();
        }

        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
        this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();

        //
        // serviceProcessInstaller1
        //
        this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
        this.serviceProcessInstaller1.Password = null;
        this.serviceProcessInstaller1.Username = null;

        //
        // serviceInstaller1
        //
        this.serviceInstaller1.Description = "Calranex Secure Endpoint device agent Crypto Service";
        this.serviceInstaller1.DisplayName = "Calranex Secure Endpoint device agent Crypto Service";
        this.serviceInstaller1.ServiceName = "Calranex Secure Endpoint device agent Crypto Service";
        this.serviceInstaller1.StartType = System.ServiceProcess.ServiceStartMode.Automatic;

        // 
        // ProjectInstaller
        // 
        this.Installers.AddRange(new System.Configuration.Install.Installer[] {
        this.serviceProcessInstaller1,
        this.serviceInstaller1});

    }
}

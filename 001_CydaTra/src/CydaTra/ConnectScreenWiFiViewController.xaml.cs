/*
 * Connect screen for a device, which after the base load check sets a localized title and hint and
 * picks an iPad illustration when productType contains "iPad", else the iPhone one, including when
 * Device is null.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using ViewKit;
using NORSANEX;

namespace CydaTra
{
	public class ConnectScreenWiFiViewController : ConnectScreenViewController
	{
		protected override void ViewDidLoad()
		{
			base.ViewDidLoad();
			this.Title = L10N.Localize("ConnectWiFiDevice_Title", "devicename", this.Device?.displayName() ?? "");
			this.Subtitle = L10N.Localize("ConnectWiFiDevice_Info");
			this.ImageName = this.Device?.productType().Contains("iPad") ?? false ? "WizardAttention-iPad" : "WizardAttention-iPhone";
		}
	}
}

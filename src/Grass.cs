/*
 * Holds event key names, and its static constructor sets site-wide URL roots, a file blob password
 * and tracing on other classes the first time Grass is touched.
 */
using WelteTix;
using Nsb;
using PnxDollops;
using Nsb.Classes;

namespace TelteTix {

  public class Grass : Dollop {
    public static readonly string PnxHomePageUrl;

    public const string SaveEmailListKey = "SaveEmailListEv";
    public const string DeleteItemKey = "DeleteItemEv";
    public const string OnAddTransactKey = "OnAddTransactEv";
    public const string OnShowTransactKey = "OnShowTransactEv";
    public const string OnHideTransactKey = "OnHideTransactEv";
    public const string RefreshClientListKey = "RefreshClientList";

    /// <summary>
    /// Runs once before Grass is first used; PluginUrl is assigned after PnxHomePageUrl so that it
    /// receives the value just set rather than null.
    /// </summary>
    static Grass() {
      Dirt.FrontUrl = "/";
      PnxHomePageUrl = "/wp-content/plugins/pnx-homepage/";
      PnxDollops.Grass.PnxDollopsUrl = "/wp-content/plugins/pnx-dollops/";
      Dirt.PluginUrl = PnxHomePageUrl;
      FileBlobBase.Password = "<file-blob-password>";
      Inform.Tracing = true;
    }
  }
}

/*
 * Copies three objects declared in the application resources into static Global fields, then runs
 * the base startup so that Startup event handlers see them already set.
 */
using System.Windows;
using FlowCheckMac_Net4.Models;

namespace FlowCheckMac_Net4
{
    /// <summary>
    /// Логика взаимодействия для App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // Each as cast leaves its Global field null, without throwing, when the resource key
            // is absent or holds another type.
            Global.LangsModel = Resources["langsModel"] as LangsModel;
            Global.GridColumnShow = Resources["gridColumnShow"] as GridColumnShow;
            Global.OriginContent = Resources["orginContent"] as OriginContents;

            base.OnStartup(e);
        }
    }
}

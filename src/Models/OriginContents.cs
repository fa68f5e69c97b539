/*
 * An observable list of raw message strings that views can bind to.
 */
using System.Collections.ObjectModel;

namespace FlowCheckMac_Net4.Models
{
    public class OriginContents : ObservableCollection<string>
    {
    }
}

/*
 * Declares a delegate type, named for server changes, that takes no arguments and returns nothing.
 */
using Ray.Aproject.SmartDent.Views;

namespace Ray.Aproject.SmartDent.ViewModels
{
    public delegate void ServerChangedEventHandler();
}

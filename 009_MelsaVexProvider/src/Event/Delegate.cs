/*
 * Event handler signature: takes a sender and event arguments, returns bool.
 */
namespace MelsaVex.Provider.Event
{
    public delegate bool ISBNHUEventHandler(object sender, ISBNHUEventArgs e);
}

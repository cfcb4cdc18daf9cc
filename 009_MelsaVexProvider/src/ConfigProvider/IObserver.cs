/*
 * Contract for objects that handle an event from a sender.
 */
using System;

using MelsaVex.Provider.Event;

namespace MelsaVex.Provider.ConfigProvider
{
    public interface IObserver
    {
        bool Handle(Object sender, ISBNHUEventArgs e);
    }
}

using System.Windows;

namespace BelriDex
{
    /// <summary>
    /// Base of the product's floating tool windows (connection warning, chat, participants,
    /// results): each subclass keeps its own single instance and static Show/Close helpers.
    /// </summary>
    public class LorvoniaWindow : Window
    {
    }
}

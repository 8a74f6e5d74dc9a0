/*
 * Base for page view models, giving each page the shared main view model.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Pridefen.Installer.BootstrapperApp.ViewModels;

public abstract class PageViewModelBase : ObservableObject
{
    protected PageViewModelBase(MainViewModel main)
    {
        Main = main;
    }

    public MainViewModel Main { get; }
}

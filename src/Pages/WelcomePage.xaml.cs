/*
 * The first page of the patcher, where the user picks a display language and the navigation
 * buttons are set from the current setup mode. On load, the language combo box is filled from the
 * session's languages and the session's language is selected, falling back to English. Picking a
 * language stores it in the session, switches the translated strings and runs the same refresh as
 * loading, so the text and buttons show the new language. In any mode other than
 * single-user/client or network-server patching, the page explains that patching is not possible.
 */
using System.Linq;

using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Constants;
using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Dialogs;
using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Internationalization;
using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Setup;
using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Utils;

namespace SolmeVik.ZenvaNex.DVD.Setup.Patcher.Pages
{
  /// <summary>
  /// Interaction logic for WelcomePage.xaml
  /// </summary>
  public partial class WelcomePage
  {
    public WelcomePage(IMainWindowController mainWindowController)
      : base(mainWindowController, "Welcome")
    {
      InitializeComponent();
      Loaded += WelcomePage_Loaded;
      IsVisibleChanged += WelcomePage_IsVisibleChanged;
    }

    private void WelcomePage_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
    {
    }

    void WelcomePage_Loaded(object sender, System.Windows.RoutedEventArgs e)
    {
      ComboBoxLanguageSelection.ItemsSource = Session.Current.Languages.Values;

      // Entries are matched by two-letter ISO code, not by reference, so an equal language object
      // held by the session still selects its entry.
      ComboBoxLanguageSelection.SelectedItem = ComboBoxLanguageSelection.Items.OfType<Language>().FirstOrDefault(p => p.TwoLetterIsoCode == Session.Current.SelectedLanguage.TwoLetterIsoCode);

      if (ComboBoxLanguageSelection.SelectedItem == null)
      {
        // If no entry has the code "en" either, nothing stays selected.
        ComboBoxLanguageSelection.SelectedItem = ComboBoxLanguageSelection.Items.OfType<Language>().FirstOrDefault(p => p.TwoLetterIsoCode == "en");
      }

      // An empty property name asks bindings to re-read every property, such as PageTitle.
      OnPropertyChanged(string.Empty);

      OnLoaded();

      AppController.UpdateProperties();
    }

    private void OnLoaded()
    {
      ResetButton(EButtonType.Next);
      ResetButton(EButtonType.Previous);
      ResetButton(EButtonType.Quit);

      if (Session.Current.SetupMode == ESetupMode.PatchSingleUserOrClient)
      {
        // The page key in the second argument makes Next lead to the install/modify/update summary
        // for single-user or client patching.
        ConfigureDefaultButtons(true, "GOTO_PAGE_INSTALLMODIFYUPDATESUMMARY", false, "", true);
        TextBlockWelcome.Text = Translation.Strings.WelcomeText;
      }
      else if (Session.Current.SetupMode == ESetupMode.PatchNetworkServer)
      {
        ConfigureDefaultButtons(true, "GOTO_PAGE_INSTALL_SERVER", false, "", true);
        TextBlockWelcome.Text = Translation.Strings.WelcomeText;
      }
      else
      {
        ConfigureDefaultButtons(false, "", false, "", true);
        // Joins the two messages with a blank line between them.
        TextBlockWelcome.Text = string.Format("{0}\r\n\r\n{1}", Translation.Strings.PatchNotPossible, Translation.Strings.ProductNotInstalled);
      }
      
      // Next is made visible in every mode, including the one where it was configured with no
      // target page.
      SetButtonVisibility(EButtonType.Next, true);
      SetButtonVisibility(EButtonType.Previous, false);

      TextBlockLanguageSelection.Text = Translation.Strings.Tongue;
      
      OnPropertyChanged("");
    }

    public string PageTitle
    {
      get
      {
        return string.Format("{0}", Translation.Strings.Patches);
      }
    }

    private void ComboBoxLanguageSelection_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
      Session.Current.SelectedLanguage = ComboBoxLanguageSelection.SelectedItem as Language;

      Translation.Strings.SetLanguage(Session.Current.SelectedLanguage);

      OnPropertyChanged(string.Empty);

      // Running OnLoaded again rebuilds the buttons and welcome text in the newly chosen language.
      OnLoaded();

      AppController.UpdateProperties();

      LogUtils.LogInfo(string.Format("Language selection set to {0}", Session.Current.SelectedLanguage.Title));
    }

    private void ListBoxCountrySelection_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
    }

    private void ListBoxCountrySelection_OnLoaded(object sender, System.Windows.RoutedEventArgs e)
    {
    }
  }
}

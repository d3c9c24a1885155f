/*
 * Builds and shows a fixed-width, topmost message window with a coloured header, a wrapping
 * message that can hold links, and Cancel and OK buttons. The constructor loads the icon and logo
 * images once into static fields and builds every control. The public properties can therefore be
 * set right after construction, and they forward straight to those controls. ShowWindow then shows
 * the window, by default queued on the current dispatcher. When ShutdownOnClose is set, closing
 * the window by any path reports a not-licensed SecurityException through ExceptionReporter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.IO;
using System.Reflection;
using System.ComponentModel;

internal class LicenseWindow : Window {
    public LicenseWindow() {
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        // The height follows the content, while the width stays fixed at 580.
        SizeToContent = SizeToContent.Height;
        Width = 580;
        Topmost = true;
        ResizeMode = ResizeMode.NoResize;

        // This flag, exposed as ShowOnDispatcher, decides whether showing is queued on the
        // dispatcher, not modality; modality comes from the argument to ShowWindow.
        ShowAsDialog = true;
        DispatcherPriority = DispatcherPriority.Normal;
        
        // Images load before the layout because BuildLayout assigns the logo source and the icon
        // is set just below; if the key image failed to load, the default icon stays.
        LoadResources();

        if(s_keyImageSource != null) {
            Icon = s_keyImageSource;
        }

        BuildLayout();
    }

    public void ShowWindow(bool asDialog) {
        if (DesignerProperties.GetIsInDesignMode(this))
            return;

        // The handler is added on every call and fires on any close, after OK as well as after
        // Cancel.
        if (ExitApplicationOnAbortLicense) {
            Closed += (_, __) => {
                ExceptionReporter.ReportException(new System.Security.SecurityException(ProductInfo.ProductName + " not licensed"));
            };
        }

        // Push closing window via BeginInvoke or Show it directly
        if (ShowAsDialog && Dispatcher.CurrentDispatcher != null) {
            // Queuing at Normal priority lets ShowWindow return before the window appears.
            Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate() { this.ShowContent(asDialog); }));
        } else {
            ShowContent(asDialog);
        }
    }

    private void ShowContent(bool asDialog) {
        // In a non-interactive session nothing is shown, and errors from Show or ShowDialog are
        // swallowed.
        if (Environment.UserInteractive) {
            try {
                if (asDialog)
                    base.ShowDialog();
                else
                    base.Show();
            } catch (Exception) {
            }
        }
    }

    public void DisallowShowDialog() {
        throw new Exception("ShowDialog() method is not allowed on NewLicensingWindow. Call Show(bool) instead.");
    }

    public void DisallowShow() {
        throw new Exception("Show() method is not allowed on NewLicensingWindow. Call Show(bool) instead.");
    }

    //
    // Properties set/get
    //
    public string Heading {
        set { titleText.Text = value; }
        get { return titleText.Text; }
    }

    public string WindowTitle {
        set { Title = value; }
        get { return Title; }
    }

    public string MessageText {
        set { messageBlock.Text = value; }
        get { return messageBlock.Text; }
    }

    public string OkButtonText {
        set { okButton.Content = value; }
        get { return okButton.Content as string; }
    }

    public string CancelButtonText {
        set { cancelButton.Content = value; }
        get { return cancelButton.Content as string; }
    }

    /// <summary>
    /// Whichever button is visible becomes the cancel button. With Cancel hidden, Esc clicks OK, so
    /// OkAction also runs on Esc.
    /// </summary>
    public bool ShowCancelButton {
        set {
            if (value) {
                cancelButton.Visibility = System.Windows.Visibility.Visible;
                cancelButton.IsCancel = true;
                okButton.IsCancel = false;
            } else {
                cancelButton.Visibility = System.Windows.Visibility.Collapsed;
                cancelButton.IsCancel = false;
                okButton.IsCancel = true;
            }
        }
        get { return cancelButton.Visibility == System.Windows.Visibility.Visible; }
    }

    public bool ShowOnDispatcher {
        set { ShowAsDialog = value; }
        get { return ShowAsDialog; }
    }

    public bool ShutdownOnClose {
        set { ExitApplicationOnAbortLicense = value; }
        get { return ExitApplicationOnAbortLicense; }
    }

    public DispatcherPriority DispatchPriority {
        set { DispatcherPriority = value; }
        get { return DispatcherPriority; }
    }

    /// <summary>
    /// Invoked on OK before the window closes, so it runs before any Closed handlers.
    /// </summary>
    public Action OkAction {
        set { OnAccept = value; }
        get { return OnAccept; }
    }

    public Brush HeaderBrush {
        set { headerBar.Fill = value; }
        get { return headerBar.Fill; }
    }

    //
    // Control Creation
    //
    protected void BuildLayout() {
        // Three rows: a 60-pixel header, a message row taking the remaining height, and a footer
        // sized to the buttons.
        rootGrid = new Grid();
        // Header
        rootGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(60, GridUnitType.Pixel) });
        // Paragraph
        rootGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
        // Footer
        rootGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

        // Font size and family are set on the grid, so text inside inherits them unless it sets
        // its own, as the title does with size 24.
        rootGrid.SetValue(TextBlock.FontSizeProperty,   (double)BaseFontSize);
        rootGrid.SetValue(TextBlock.FontFamilyProperty, new FontFamily("Verdana"));

        // The title and logo share row 0 with this bar and draw on top of it because they are
        // added after it.
        headerBar = new Rectangle() { Fill = AccentBrush };
        Grid.SetRow(headerBar, 0);
        rootGrid.Children.Add(headerBar);

        titleText = new TextBlock() {
            FontSize = 24,
            VerticalAlignment = System.Windows.VerticalAlignment.Center,
            Foreground = System.Windows.Media.Brushes.White,
            Margin = new System.Windows.Thickness(24, 0, 0, 0)
        };
        Grid.SetRow(titleText, 0);
        rootGrid.Children.Add(titleText);

        // Source is null when the logo resource was not found, which leaves the image empty.
        logoControl = new System.Windows.Controls.Image() {
            HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
            VerticalAlignment = System.Windows.VerticalAlignment.Center,
            Height = 40,
            Margin = new System.Windows.Thickness(0, 0, 16, 0),
            Source = s_logoImageSource,
            SnapsToDevicePixels = true,
            UseLayoutRounding = true,
            ToolTip = "TELRABEX d.o.o. (www.telrabex.example)"
        };
        Grid.SetRow(logoControl, 0);
        rootGrid.Children.Add(logoControl);

        messagePanel = new StackPanel() { Orientation = Orientation.Vertical, Margin = new Thickness(24, 32, 16, 16) };
        Grid.SetRow(messagePanel, 1);
        rootGrid.Children.Add(messagePanel);

        // LineHeight is two units above the font size, so a base size of 14 gives 16.
        messageBlock = new LinkTextBlock() {
            TextWrapping = TextWrapping.Wrap,
            Foreground = TextBrush,
            FontSize = BaseFontSize,
            LineHeight = BaseFontSize + 2,
            LinkForeground = System.Windows.Media.Brushes.Blue
        };

        // Clicked links open through the shell with the default handler; a failure to start it is
        // ignored.
        messageBlock.HyperlinkClick += (_, b) => {
            try {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(b.Link) { UseShellExecute = true });
            } catch (Exception) {
                // Cannot open Url
            }
        };

        messagePanel.Children.Add(messageBlock);

        buttonPanel = new StackPanel() { HorizontalAlignment = System.Windows.HorizontalAlignment.Right, Orientation = Orientation.Horizontal, Margin = new Thickness(16, 24, 16, 12) };
        Grid.SetRow(buttonPanel, 2);
        rootGrid.Children.Add(buttonPanel);

        // Cancel is added before OK, so OK sits at the far right of this right-aligned row. OK is
        // the default button for Enter, and Cancel starts as the cancel button for Esc.
        cancelButton = new System.Windows.Controls.Button() { Content = "Cancel", IsCancel = true, Padding = new Thickness(16, 3, 16, 3), MinWidth = 80, SnapsToDevicePixels = true, UseLayoutRounding = true };
        cancelButton.Click += OnCancelButtonClick;
        buttonPanel.Children.Add(cancelButton);

        okButton = new System.Windows.Controls.Button() { Content = "OK", IsDefault = true, Padding = new Thickness(16, 3, 16, 3), Margin = new Thickness(12, 0, 0, 0), MinWidth = 80, SnapsToDevicePixels = true, UseLayoutRounding = true };
        okButton.Click += OnAcceptButtonClick;
        buttonPanel.Children.Add(okButton);

        Content = rootGrid;
    }

    private void OnAcceptButtonClick(object sender, RoutedEventArgs e) {
        if (OnAccept != null) OnAccept();
        Close();
    }

    private void OnCancelButtonClick(object sender, RoutedEventArgs e) {
        Close();
    }

    private void LoadResources() {
        // The images are static and shared by all windows. Loading is skipped only when both are
        // present, so a missing image is looked for again at each construction.
        if (s_keyImageSource != null && s_logoImageSource != null) return;

        string keyImageResourceName  = null;
        string logoImageResourceName  = null;

        try {
            Assembly assembly = Assembly.GetExecutingAssembly();
            string[] resourceNames = assembly.GetManifestResourceNames();
            // Resources are matched by name suffix, so any prefix is accepted, and the loop stops
            // once both are found.
            foreach (string resourceName in resourceNames) {
                if (resourceName.EndsWith("Resources.key.png")) {
                    keyImageResourceName = resourceName;
                } else if (resourceName.EndsWith("Resources.telrabex-logo.png")) {
                    logoImageResourceName = resourceName;
                }
                
                if(keyImageResourceName != null && logoImageResourceName != null) {
                    break;
                }
            }

            if (keyImageResourceName != null) {
                // OnLoad reads the whole stream during EndInit, so the using block may dispose it;
                // Freeze then lets one image be shared by every window.
                using (Stream imageStream = assembly.GetManifestResourceStream(keyImageResourceName)) {
                    if (imageStream != null) {
                        s_keyImageSource = new BitmapImage();
                        s_keyImageSource.BeginInit();
                        s_keyImageSource.CacheOption = BitmapCacheOption.OnLoad; // Read all data from stream before freezng the object
                        s_keyImageSource.StreamSource = imageStream;
                        s_keyImageSource.EndInit();
                        s_keyImageSource.Freeze();
                    }
                }
            }

            if (logoImageResourceName != null) {
                using (Stream imageStream = assembly.GetManifestResourceStream(logoImageResourceName)) {
                    if (imageStream != null) {
                        s_logoImageSource = new BitmapImage();
                        s_logoImageSource.BeginInit();
                        s_logoImageSource.CacheOption = BitmapCacheOption.OnLoad; // Read all data from stream before freezng the object
                        s_logoImageSource.StreamSource = imageStream;
                        s_logoImageSource.EndInit();
                        s_logoImageSource.Freeze();
                    }
                }
            }
        } catch {
            // Just ignore error getting the resource
        }
    }
    

    /// <summary>
    /// Shared colours: AccentBrush is the header's default fill and TextBrush colours the message.
    /// </summary>
    public static readonly SolidColorBrush AccentBrush = new SolidColorBrush(Color.FromRgb(56, 142, 246)); // = #388ef6

    public static readonly SolidColorBrush WarningBrush = new SolidColorBrush(Color.FromRgb(255, 122, 0)); // = #ff7a00
    public static readonly SolidColorBrush TextBrush = new SolidColorBrush(Color.FromRgb(33, 33, 33)); // = #212121

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public static long HiddenCounter;

    protected Grid rootGrid;
    protected Rectangle headerBar;
    protected TextBlock titleText;
    protected System.Windows.Controls.Image logoControl;
    protected StackPanel messagePanel;
    protected StackPanel buttonPanel;

    protected LinkTextBlock messageBlock;
    protected System.Windows.Controls.Button cancelButton;
    protected System.Windows.Controls.Button okButton;

    private bool ShowAsDialog;
    private bool ExitApplicationOnAbortLicense;
    private DispatcherPriority DispatcherPriority;
    private Action OnAccept;

    /// <summary>
    /// Read only while BuildLayout runs inside the constructor, so a value set in an object
    /// initializer or later leaves the built controls unchanged.
    /// </summary>
    public double BaseFontSize = 14;

    /// <summary>
    /// Static, so the decoded images are shared; each stays null until LoadResources finds its
    /// resource.
    /// </summary>
    private static BitmapImage s_keyImageSource;
    private static BitmapImage s_logoImageSource;
}

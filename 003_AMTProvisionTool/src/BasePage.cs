using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using MelsaVex.Helper.Logger;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Xml;


namespace AMTProvisionTool
{
    /// <summary>
    /// Base page class for the wizard pages.
    /// </summary>
    public class BasePage : Grid
    {
        public BasePage()
        {
            this.Loaded += BasePage_Loaded;
        }

        void BasePage_Loaded(object sender, RoutedEventArgs e)
        {
            this.KeyDown += new System.Windows.Input.KeyEventHandler(BasePage_KeyDown);
            AddHandler(Hyperlink.ClickEvent,new RoutedEventHandler(Hyperlink_Click));
        }

        void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is Hyperlink)
            {
                Hyperlink hyperlink = e.OriginalSource as Hyperlink;
                try
                {
                    // Substring throws for a URI shorter than seven characters. The catch below
                    // logs that and the click is dropped.
                    string navigateTarget = hyperlink.NavigateUri.ToString().Substring(0, "file://".Length);
                    if (navigateTarget.ToLower().Equals("file://"))
                    {
                        // The target navigate uri is html file, and should be shown in user manual
                        string strUserManualHtmlIndex = hyperlink.NavigateUri.ToString().Substring("file://".Length + 1);
                        UserManualWrapper.ShowHelp(strUserManualHtmlIndex, hyperlink.Tag);
                    }
                    else if (navigateTarget.ToLower().Equals("http://"))
                    {
                        // Open external uri
                        System.Diagnostics.Process.Start(hyperlink.NavigateUri.AbsoluteUri);
                    }
                }
                catch (Exception except)
                {
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error,
                        "GenericMsgBox.Hyperlink_Click",
                        "Exception : {0}",
                        except.Message);
                    // No matter what error is, we do nothing then. 
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Parse a string contains a (Index)Hyperlink.
        /// There is only one hyperlink Support.
        /// As we planed to use hyperlink in first, we build a scheme,
        /// So, change it to common text control is very easy.
        /// </summary>
        /// <param name="str">the string to parse.</param>
        /// <param name="tb">the text block.</param>
        protected void ParseContentEx(
            string str,
            TextBlock tb
            )
        {
            // Handles one tagged element per pass. Text before the element becomes a Run, the
            // element becomes an inline, and scanning resumes after the element's end marker.
            int startIndex = 0;
            int iStart = 0;
            int iEnd = 0;

            APUIHelper.enumAPUIType curType = APUIHelper.enumAPUIType.none;
            Run run = null;


            tb.Inlines.Clear();
            if (string.IsNullOrEmpty(str))
            {
                return;
            }

            while (!string.IsNullOrEmpty(str.Substring(startIndex)))
            {
                curType = APUIHelper.enumAPUIType.none;
                // iStart and iEnd are relative to the substring starting at startIndex. They are
                // turned into absolute positions only when passed to GenerateAPUIInline.
                iStart = APUIHelper.FindAPUIStartIndex(str.Substring(startIndex), ref curType);
                // There is no Hyperlink
                if (iStart == -1)
                {
                    run = new Run(str.Substring(startIndex));
                    tb.Inlines.Add(run);
                    return;
                }

                if (iStart != 0)
                {
                    run = new Run(str.Substring(startIndex, iStart));
                    tb.Inlines.Add(run);
                }

                iEnd = APUIHelper.FindAPUIEndIndex(curType, str.Substring(startIndex));
                // An element without an end marker stops parsing. The element and the text after
                // it are dropped.
                if (iEnd == -1)
                {
                    return;
                }

                Inline inlineToAdd = APUIHelper.GenerateAPUIInline(
                    curType, 
                    str, 
                    startIndex + iStart, 
                    startIndex + iEnd);
                if (inlineToAdd != null)
                {
                    tb.Inlines.Add(inlineToAdd);
                }
                startIndex += iEnd + APUIHelper.GetAPUIEndLength(curType);
            }
        }

        /// <summary>
        /// Parse a string contains one ore more hyperlink.
        /// </summary>
        /// <param name="str">the string to parse.</param>
        /// <param name="tb">the text block.</param>
        protected void ParseContent(
            string str, 
            TextBlock tb
            )
        {
            int startIndex = 0;
            int iStart = 0;
            int iEnd = 0;
            Run run = null;

            if (string.IsNullOrEmpty(str))
            {
                return;
            }

            // Each pass copies plain text as a Run, then parses one "<Hyperlink
            // ...>...</Hyperlink>" fragment as XAML. The loop continues from just after
            // "</Hyperlink>".
            while (true)
            {
                // Check if there is Hyperlink
                iStart = str.IndexOf("<Hyperlink", startIndex);

                // There is no Hyperlink
                if (iStart == -1)
                {
                    run = new Run(str.Substring(startIndex));
                    tb.Inlines.Add(run);
                    return;
                }

                if (iStart != 0)
                {
                    run = new Run(str.Substring(startIndex, iStart-startIndex));
                    tb.Inlines.Add(run);
                }
                                
                // The search for the closing tag starts at the opening tag, so the first closing
                // tag after it is taken. Nested hyperlinks are not supported.
                iEnd = str.IndexOf("</Hyperlink>", iStart);
                
                // Hyperlink must be also in string
                if (iEnd == -1)
                {                    
                    break;
                }
                if (iEnd == 0)
                {                    
                    return;
                }

                // The fragment must be valid XAML on its own, including its namespace declaration,
                // or XamlReader.Load throws to the caller.
                string hyperlinkContent = str.Substring(iStart, iEnd - iStart + "</Hyperlink>".Length);
                System.IO.StringReader stringReader = new System.IO.StringReader(hyperlinkContent);
                XmlReader reader = XmlReader.Create(stringReader);

                Hyperlink toAdd = (Hyperlink)XamlReader.Load(reader);
                // Keeps the link out of tab order so focus stays on the wizard buttons.
                toAdd.Focusable = false;
                tb.Inlines.Add(toAdd);
                startIndex = iEnd + "</Hyperlink>".Length;
            }
        }

        /// <summary>
        /// Enter triggers Next whenever Next is enabled, whatever control has focus. Back and
        /// Cancel respond only when they are enabled and focused themselves.
        /// </summary>
        void BasePage_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                if (Wizard.NextButton.IsEnabled)
                {
                    Wizard.NextButton_Click(this, null);
                }
                else if (Wizard.BackButton.IsEnabled && Wizard.BackButton.IsFocused)
                {
                    Wizard.BackButton_Click(this, null);
                }
                else if (Wizard.CancelButton.IsEnabled && Wizard.CancelButton.IsFocused)
                {
                    Wizard.CancelButton_Click(this, null);
                }
            }
        }

        /// <summary>
        /// Indicate if the page is hidden on middle pane. Manditory
        /// </summary>
        public virtual bool Hidden
        {
            get;
            set;
        }
        /// <summary>
        /// Indicate the page name. Manditory
        /// </summary>
        public virtual string Name
        {
            get;
            set;
        }
        /// <summary>
        /// Indicate if the page is the active page. Manditory
        /// </summary>
        public virtual bool Active
        {
            get;
            set;
        }
        /// <summary>
        /// Called before the page is prepare to active. 
        /// Return true if this page can be active; otherwise dont active this page(optional).
        /// </summary>
        public virtual bool OnPreActive()
        {
            return true;
        }
        /// <summary>
        /// Called when the page is active. 
        /// Return true for success(optional).
        /// In this function you may do thing to update UI.
        /// </summary>
        public virtual bool OnActive()
        {
            return true;
        }
        /// <summary>
        /// Called on next button click. 
        /// Return true for success(optional).
        /// In this function you may do thing to process the Next click event.
        /// </summary>
        public virtual bool OnExecute()
        {
            return true;
        }
        /// <summary>
        /// Called on cancel button click. 
        /// Return true for success(optional).
        /// In this function you may do thing to process the Cancel click event.
        /// </summary>
        public virtual bool OnFinishCancel()
        {
            return true;
        }
        /// <summary>
        /// Called on back button click. 
        /// Return true for success(optional).
        /// In this function you may do thing to process the Back click event.
        /// </summary>
        public virtual bool OnBack()
        {
            return true;
        }
        /// <summary>
        /// Called by Wizard for do dispose for the page. 
        /// Return true for success(optional).
        /// It should return true if resource cleaned up(optional).
        /// It should return false if dispose cannot complete.
        /// </summary>
        public virtual bool DoDispose()
        {
            return true;
        }
        
        /// <summary>
        /// The Wizard handle.
        /// </summary>
        public AMTProvisionWizard Wizard
        {
            get
            {
                return AMTProvisionWizard.GetMainWindow();                   
            }
        }
        
    }
}

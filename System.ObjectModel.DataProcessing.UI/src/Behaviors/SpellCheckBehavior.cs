/*
 * Adds spell checking to the editable text box inside a DataGridCellTextBox. When the behavior
 * attaches, or later when the cell creates its inner text box, it subscribes once to that box's
 * text, caret, focus, key, size and scroll events. It also installs a context menu and the
 * add-word command binding. Each relevant event sends only the visible part of the text to the
 * speller and shifts the reported positions back into whole-text coordinates. The results are
 * stored in Errors and passed to SpellCheckErrorAdorner, which underlines them. Errors is shared
 * state: CurrentError picks the error under the caret, and that choice drives the context-menu
 * suggestions and the add-word command. While a focused box is being typed in, the word under the
 * caret is left out of the highlights unless IsCheckEditableWord is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrivio.SpellCheck;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Input;
using System.Windows;

namespace System.ObjectModel.DataProcessing.UI.Behaviors
{
    /// <summary>
    /// Works on the DataGridCellTextBox only through its PART_EditableTextBox and its
    /// InternalTextBoxInitialized event; every handler below reaches the inner box through
    /// _textBox.
    /// </summary>
    public class SpellCheckBehavior : Behavior<DataGridCellTextBox>
    {
        #region Properties

        /// <summary>
        /// One binding per instance, made in the constructor, added to the inner box's
        /// CommandBindings in subscriber and removed in OnDetaching; keeping the same instance is
        /// what lets Remove find it.
        /// </summary>
        CommandBinding _addWordCommandBinding;
        static RoutedUICommand __addWordCommand;
        /// <summary>
        /// Created on first access and then shared by every behavior instance; it is bound to
        /// Ctrl+Insert, and each instance attaches its own handlers through _addWordCommandBinding.
        /// </summary>
        public static RoutedUICommand AddWordCommand
        {
            get
            {
                if (__addWordCommand == null)
                {
                    InputGestureCollection inputs = new InputGestureCollection();
                    inputs.Add(new System.Windows.Input.KeyGesture(Key.Insert, ModifierKeys.Control, "Ctrl+Ins"));
                    __addWordCommand = new RoutedUICommand("Добавить слово", "AddWordCommand", typeof(TextBox), inputs);
                }
                return __addWordCommand;
            }
        }

        /// <summary>
        /// Построение контекстного меню
        /// </summary>
        private void buildContextMenu()
        {
            if (_textBox == null)
                return;
            ContextMenu contextMenu = _textBox.ContextMenu;
            if (contextMenu == null )
                contextMenu = new ContextMenu();

            MenuItem currMenuItem = new MenuItem() 
            { 
                Command = ApplicationCommands.Copy,
                Header = "Копировать"
            };
            contextMenu.Items.Add(currMenuItem);
            currMenuItem = new MenuItem()
            {
                Command = ApplicationCommands.Paste,
                Header = "Вставить"
            };
            contextMenu.Items.Add(currMenuItem);
            currMenuItem = new MenuItem()
            {
                Command = ApplicationCommands.Cut,
                Header = "Вырезать"
            };
            contextMenu.Items.Add(currMenuItem);
            // With no Header set, WPF takes the item's text and its Ctrl+Ins gesture text from the
            // RoutedUICommand.
            MenuItem mnuItemSpellChanger = new MenuItem()
            {
                Command = AddWordCommand
            };
            contextMenu.Items.Add(mnuItemSpellChanger);
            _textBox.ContextMenu = contextMenu;
        }

        /// <summary>
        /// Проверка на возможность добавления слова в словарь
        /// </summary>
        private void CanAddWordToDict(object sender, CanExecuteRoutedEventArgs e)
        {
            // The add-word item is enabled only while the caret sits on or right after a
            // highlighted error, as CurrentError decides.
            e.CanExecute = IsErrorWord;
        } 

        /// <summary>
        /// Добавление слова в словарь
        /// </summary>
        private void AddWordToDict(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                addWord();
                // The recheck right after adding lets the newly accepted word lose its underline;
                // any exception from either step is swallowed.
                spellCheck();
            }
            catch { };
        }

        /// <summary>
        /// Выполнить добавление слова
        /// </summary>
        private void addWord()
        {
            if (_speller != null)
            {
                _speller.Add(CurrentErrorWord);
            }
        }

        /// <summary>
        /// Заменить неверное слово на предложенный вариант
        /// </summary>
        private void ReplaceErrorWithSuggestion(ISpellingError e, string suggestion)
        {
            if (_textBox == null)
                return;
            try
            {
                // e.Start is already in whole-text coordinates because SpellError added the
                // visible offset. Example: text "helo world", error Start 0, Length 4, suggestion
                // "hello" gives "hello world" with the caret at 0.
                string text = _textBox.Text.Remove(e.Start, e.Length);
                text = text.Insert(e.Start, suggestion);
                // Assigning Text raises TextChanged, which runs a fresh check over the new text.
                _textBox.Text = text;
                _textBox.CaretIndex = e.Start;
            }
            catch { };
        }

        /// <summary>
        /// Максимальное число элементов для предложенных вариантов исправления в контекстном меню
        /// </summary>      
        public static int SuggestionInContextMenuCount = 8;
        /// <summary>
        /// Является ли отображаемое текстовое поле в режиме проверки правописания
        /// </summary>
        public bool IsEnableSpelling
        {
            // Defaults to false, and spellCheck does nothing while it is false, so checking must
            // be switched on explicitly.
            get { return (bool)GetValue(IsEnableSpellingProperty); }
            set { SetValue(IsEnableSpellingProperty, value); }
        }
        /// <summary>
        /// Видимая форма маркера IsEnableSpelling
        /// </summary>
        public static readonly DependencyProperty IsEnableSpellingProperty =
            DependencyProperty.Register("IsEnableSpelling", typeof(bool), typeof(SpellCheckBehavior), new PropertyMetadata(false, OnIsEnableSpellingChanged));

        /// <summary>
        /// Изменение IsEnableSpelling, в том числе из привязки, стиля или разметки;
        /// пока поведение не присоединено к текстовому полю, проверять нечего
        /// </summary>
        private static void OnIsEnableSpellingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SpellCheckBehavior behavior = (SpellCheckBehavior)d;
            if (behavior.AssociatedObject == null || behavior._textBox == null)
                return;
            // Switching on runs a full check at once; switching off only removes the underlines.
            if ((bool)e.NewValue)
            {
                behavior.spellCheck();
            }
            else
            {
                SpellCheckErrorAdorner.RemoveAllErrors(behavior._textBox);
            }
        }

        /// <summary>
        /// When true, every text change is checked with nothing excluded, and caret moves by
        /// arrows, Home, End or selection changes do not trigger rechecks. Defaults to false.
        /// </summary>
        public bool IsCheckEditableWord 
        {
            get { return (bool)GetValue(IsCheckEditableWordProperty); }
            set { SetValue(IsCheckEditableWordProperty, value); }
        }
        public static readonly DependencyProperty IsCheckEditableWordProperty =
            DependencyProperty.Register("IsCheckEditableWord", typeof(bool), typeof(SpellCheckBehavior), new PropertyMetadata(false));
        /// <summary>
        /// Текстовое поле
        /// </summary>
        private TextBox _textBox
        {
            get
            {
                DataGridCellTextBox parent=base.AssociatedObject;
                // Looked up on every access, so it is null until the cell has created its inner
                // text box; it also needs AssociatedObject, which is why OnIsEnableSpellingChanged
                // tests that first.
                return  parent.PART_EditableTextBox;
            }
        }
        /// <summary>
        /// Определяет: находится ли курсор в текстовом поле над некорректным словом
        /// </summary>
        public bool IsErrorWord
        {
            get { return CurrentError != null ; }
        }
        /// <summary>
        /// Некорректное слово, над которым находится курсор
        /// </summary>
        public string CurrentErrorWord
        { 
            get 
            { 
                string w = "";
                if (CurrentError != null)
                    w = CurrentError.Word;
                return w; 
            } 
        }
        /// <summary>
        /// Объект некорректного варианта написания, 
        /// над некорректным текстом которого находится курсор
        /// </summary>
        public ISpellingError CurrentError
        {
            get
            {
                ISpellingError err = null;
                int pos = _textBox.CaretIndex;
                if (Errors != null)
                    err = Errors.FirstOrDefault(e => e.Start <= pos && pos <= e.Start + e.Length);
                return err;
            }
        }
        /// <summary>
        /// Список некорректных вариантов написания
        /// </summary>
        private IList<ISpellingError> Errors { get; set; }
        
        /// <summary>
        /// Смещение видимого текста
        /// </summary>
        private int VisibleIndex { get; set; }
        /// <summary>
        /// Видимый текст
        /// </summary>
        private string VisibleText
        {
            get
            {
                // Reset first, so every fallback path below returns text whose offset is 0.
                VisibleIndex = 0;
                string text = _textBox.Text;
                // Null or empty text is returned as it is, with offset 0.
                if (!string.IsNullOrEmpty(_textBox.Text))
                {
                    try
                    {
                        int firstIndex = 0;
                        int lastIndex = _textBox.Text.Length;

                        int fLine = _textBox.GetFirstVisibleLineIndex();
                        int lLine = _textBox.GetLastVisibleLineIndex();
                        // When the first visible line is the top one, the range already starts at
                        // character 0.
                        if (fLine > 0)
                        {
                            firstIndex = _textBox.GetCharacterIndexFromLineIndex(fLine);
                        }
                        if (lLine > 0)
                        {
                            lastIndex = _textBox.GetCharacterIndexFromLineIndex(lLine);
                            string s = _textBox.GetLineText(lLine);
                            if (!string.IsNullOrEmpty(s))
                            {
                                lastIndex += s.Length;
                            }
                        }
                        text = _textBox.Text.Substring(firstIndex, (lastIndex - firstIndex));
                        // The offset is stored only after the substring succeeds; if any call
                        // above throws, the catch leaves the whole text with offset 0 and traces
                        // the exception.
                        VisibleIndex = firstIndex;
                    }
                    catch (Exception ex) 
                    { System.Diagnostics.Trace.TraceError("Невозможно выполнить: {0}", ex.ToString()); }
                }

                return text;
            }
        }

        /// <summary>
        /// Wraps an error reported against the visible substring and shifts its Start by the
        /// visible offset into whole-text coordinates, passing Length, Word and Suggestions
        /// through. Key uses the same Start_Length_Word format as WordInfo.Key so the two can be
        /// joined; example: error at 3, offset 40, word "teh" gets Start 43 and Key "43_3_teh".
        /// </summary>
        private class SpellError : Norrivio.SpellCheck.ISpellingError
        {
            public SpellError(ISpellingError e, int offset)
            {
                InternalError = e;
                Start = e.Start + offset;
            }
            public ISpellingError InternalError { get; private set; }

            public int Start { get; private set; }
            public int Length { get { return InternalError.Length; } }
            public string Word { get { return InternalError.Word; } }
            public IEnumerable<string> Suggestions { get { return InternalError.Suggestions; } }
            public string Key 
            { 
                get { return string.Format("{0}_{1}_{2}", Start, Length, Word); } 
            }
        }
        #endregion 

        #region fields

        /// <summary>
        /// Set by GotFocus and cleared by LostFocus; only while it is true does typing exclude the
        /// current word and do Left, Right, Home and End compare word positions.
        /// </summary>
        private bool _textboxIsInFocus;
       
        private ISpeller _speller;
        #endregion 
        
        #region constructors 

        /// <summary>
        /// Each instance owns its speller and command binding; nothing is attached to a text box
        /// until OnAttached.
        /// </summary>
        public SpellCheckBehavior()
        {
            _speller = new OrthoSpeller();
            _addWordCommandBinding = new CommandBinding(AddWordCommand, AddWordToDict, CanAddWordToDict);
        }                
        #endregion 

        #region methods

        /// <summary>
        /// The inner text box may not exist yet at attach time, so the behavior both listens for
        /// InternalTextBoxInitialized and tries to subscribe directly; the _isSubscribed flag keeps
        /// the two paths from hooking events twice.
        /// </summary>
        protected override void OnAttached()
        {
            if (base.AssociatedObject != null)
            {
                base.AssociatedObject.InternalTextBoxInitialized += AssociatedObject_InternalTextBoxInitialized;
            }
            if (_textBox != null)
            {
                subscriber();
            }
            base.OnAttached();
        }

        private void AssociatedObject_InternalTextBoxInitialized(object sender, EventArgs e)
        {
            subscriber();
        }

        /// <summary>
        /// True once events, menu and command binding are installed on the inner box; OnDetaching
        /// undoes them only when it is set.
        /// </summary>
        bool _isSubscribed = false;
        private void subscriber()
        {
            if (_isSubscribed)
                return;
            if (_textBox == null)
                return;

            buildContextMenu();

            _textBox.TextChanged += _textBox_TextChanged;      
            _textBox.SizeChanged += _textBox_SizeChanged;
            _textBox.PreviewKeyDown += _textBox_PreviewKeyDown;
            _textBox.IsVisibleChanged += _textBox_IsVisibleChanged;
            _textBox.LostFocus += _textBox_LostFocus;
            _textBox.GotFocus += _textBox_GotFocus;
            _textBox.SelectionChanged += _textBox_SelectionChanged;
            _textBox.ContextMenuOpening += _textBox_ContextMenuOpening;

            _textBox.AddHandler(ScrollViewer.ScrollChangedEvent, new RoutedEventHandler(_textBox_ScrollChanged));
            _textBox.CommandBindings.Add(_addWordCommandBinding);
            if (base.AssociatedObject != null)
            {
                // After a successful subscription the initialization event is no longer needed.
                base.AssociatedObject.InternalTextBoxInitialized -= AssociatedObject_InternalTextBoxInitialized;
            }
            _isSubscribed = true;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            if (base.AssociatedObject != null)
            {
                // The init handler is removed even when subscription never happened, since
                // OnAttached may have added it without the inner box ever appearing.
                base.AssociatedObject.InternalTextBoxInitialized -= AssociatedObject_InternalTextBoxInitialized;
            }
            if (!_isSubscribed)
                return;

            if (_textBox == null)
                return; 
            
            _textBox.TextChanged -= _textBox_TextChanged;
            _textBox.SizeChanged -= _textBox_SizeChanged;
            _textBox.PreviewKeyDown -= _textBox_PreviewKeyDown;
            _textBox.IsVisibleChanged -= _textBox_IsVisibleChanged;
            _textBox.LostFocus -= _textBox_LostFocus;
            _textBox.GotFocus -= _textBox_GotFocus;
            _textBox.ContextMenuOpening -= _textBox_ContextMenuOpening;
            _textBox.SelectionChanged -= _textBox_SelectionChanged;
            // A new delegate to the same method and target compares equal, so this removes the
            // handler added in subscriber.
            _textBox.RemoveHandler(ScrollViewer.ScrollChangedEvent, new RoutedEventHandler(_textBox_ScrollChanged));
            _textBox.CommandBindings.Remove(_addWordCommandBinding);

            _isSubscribed = false;
        }

        /// <summary>
        /// Zero-based number of the word the caret was last known to be in, or -1 when it was
        /// between words; used to notice the caret moving into another word.
        /// </summary>
        int _wordIndex;
        private void _textBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // With IsCheckEditableWord on, every edit is already checked in TextChanged, so caret
            // moves are ignored here.
            if (IsCheckEditableWord)
                return;
            int w_index = StringExtension.GetWordIndex(_textBox.Text, _textBox.CaretIndex);
            // Recheck when the caret leaves a word or enters a different one, so a word excluded
            // while it was typed gets its underline back.
            if (w_index == -1 || w_index != _wordIndex)
                spellCheck();

            _wordIndex = w_index;
        }        

        private void _textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (IsCheckEditableWord)
            {
                spellCheck();
                return;
            }

            if (_textboxIsInFocus)
            {
                int w_index = StringExtension.GetWordIndex(_textBox.Text, _textBox.CaretIndex);
                if (w_index != -1)
                {
                    _wordIndex = w_index;
                    // While the box has focus, the word under the caret is found and its error, if
                    // any, is left out of the highlights so it is not underlined mid-typing; if
                    // the word cannot be found, a full check runs instead.
                    var wordInfo = StringExtension.GetWordByIndex(_textBox.Text, w_index);
                    if (wordInfo != null)
                    {
                        spellCheck(new WordInfo[] { wordInfo });
                        return;
                    }
                    spellCheck();
                }
                else
                    spellCheck();
            }
            else
                spellCheck();
        }

        private void _textBox_GotFocus(object sender, RoutedEventArgs e)
        {
            _textboxIsInFocus = true;
            // Only records the word under the caret; no check runs on focus.
            _wordIndex = StringExtension.GetWordIndex(_textBox.Text, _textBox.CaretIndex);
        }


        private void _textBox_LostFocus(object sender, RoutedEventArgs e)
        {
            _textboxIsInFocus = false;
            // Full check with nothing excluded, so the word last being typed is underlined if it
            // is wrong.
            spellCheck();
        }


        private void _textBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            spellCheck();
        }

        private void _textBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Vertical moves and Enter can change the visible lines or the current word, so they
            // always trigger a full check, even with IsCheckEditableWord on.
            bool isOtherPressed =
                   e.Key == Key.Up
                || e.Key == Key.Down
                || e.Key == Key.PageUp
                || e.Key == Key.PageDown
                || e.Key == Key.Return
                ;
            if (isOtherPressed)
            {
                spellCheck();
                return;
            }

            if (IsCheckEditableWord)
                return;
            if (e.Key ==Key.Left
               || e.Key == Key.Right
               || e.Key == Key.Home
               || e.Key == Key.End            
                )
            {
                if (_textboxIsInFocus)
                {
                    // PreviewKeyDown runs before the caret moves, so the new caret position is
                    // predicted from the key. Example: caret 5 with Left gives 4, caret 0 with
                    // Left stays 0, End gives the text length.
                    int caretIndex = _textBox.CaretIndex;
                    switch (e.Key)
                    {
                        case Key.Left:
                            caretIndex--;
                            if (caretIndex < 0)
                                caretIndex = 0;
                            break;
                        
                        case Key.Right:
                            caretIndex++;
                            if (caretIndex > _textBox.Text.Length)
                                caretIndex = _textBox.Text.Length;
                            break;
                        case Key.Home:
                            caretIndex = 0;
                            break;
                        case Key.End:
                            caretIndex = _textBox.Text.Length;
                            break;
                    }
                    int w_index = StringExtension.GetWordIndex(_textBox.Text, caretIndex);

                    // Same rule as in SelectionChanged: recheck only when the predicted position
                    // leaves a word or lands in another.
                    if (w_index == -1 || w_index != _wordIndex)
                    {
                        spellCheck();
                    }
                    _wordIndex = w_index;
                }
            }
        }

        private void _textBox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A new size changes which lines are visible and where characters are drawn, so the
            // underlines are rebuilt.
            spellCheck();
        }

        private void _textBox_ScrollChanged(object sender, RoutedEventArgs e)
        {
            ScrollChangedEventArgs eArgs = e as ScrollChangedEventArgs;
            // ScrollChanged also fires for extent or viewport changes with no offset change; only
            // a real horizontal or vertical move triggers a recheck.
            bool isChange = eArgs != null
                            &&
                            (
                            Math.Abs(eArgs.HorizontalChange) > 0
                            || Math.Abs(eArgs.VerticalChange) > 0
                            );
            if (isChange)
                spellCheck();
        }

        private void _textBox_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                // A fresh menu is built on every opening: up to SuggestionInContextMenuCount
                // suggestions and a separator when the caret is on an error, then the standard
                // items from buildContextMenu. Exceptions are swallowed.
                ContextMenu menu = new ContextMenu();
            

                if (IsErrorWord)
                {
                    foreach (string suggestion in CurrentError.Suggestions.TakeWhile((s, i) => i < SuggestionInContextMenuCount))
                    {
                        MenuItem imenu = new MenuItem();
                        imenu.Header = suggestion;
                        // Copied per iteration so each click handler keeps its own suggestion.
                        string currSuggestion = suggestion;
                        // CurrentError is read again when the item is clicked, using the caret
                        // position at that moment.
                        imenu.Click += (s, args) => { ReplaceErrorWithSuggestion(CurrentError, currSuggestion); };
                        menu.Items.Add(imenu);
                    }
                    menu.Items.Add(new Separator());
                }
                _textBox.ContextMenu = menu;
                buildContextMenu();
            }
            catch { };
        }

        private void spellCheck()
        {
            // Checking needs a speller, an inner text box and IsEnableSpelling on; otherwise the
            // previous Errors and underlines are left as they are.
            if (_speller != null && _textBox != null && IsEnableSpelling)
            {
                try
                {
                    
                    // Only the visible text is sent to the speller; the ToList below shifts
                    // positions immediately, while VisibleIndex still matches this read.
                    Errors = _speller.Check(VisibleText);
                    if (Errors != null)
                    {
                        Errors = Errors.Select(e => (ISpellingError)new SpellError(e, VisibleIndex)).ToList();
                    }
                    // HighLight replaces every previous underline on the box, so a null list just
                    // clears them.
                    SpellCheckErrorAdorner.HighLight(_textBox, Errors);
                }
                catch { };
            }
        }

        /// <summary>
        /// Same as spellCheck, but drops errors whose Start, Length and Word equal one of
        /// exceptWords. Example: a WordInfo at 10 with word "teh" has Key "10_3_teh" and removes
        /// the error with that same key.
        /// </summary>
        private void spellCheck(IEnumerable<WordInfo> exceptWords)
        {
            if (_speller != null && _textBox != null && IsEnableSpelling)
            {
                try
                {
                    
                    Errors = _speller.Check(VisibleText);
                    if (Errors != null)
                    {
                        Errors = Errors.Select(e => (ISpellingError)new SpellError(e, VisibleIndex)).ToList();

                        if (exceptWords != null)
                        {
                            var removed = Errors.Join(exceptWords, err => err.Key, word => word.Key, (err,word)=>err);
                            Errors = Errors.Except(removed).ToList();
                        }
                    }
                    SpellCheckErrorAdorner.HighLight(_textBox, Errors);
                }
                catch { };
            }
        }

        /// <summary>
        /// Tells whether the range of len characters at offset holds any punctuation, separator or
        /// control character; returns false for a missing box, empty text, zero length or a range
        /// running past the end.
        /// </summary>
        private bool isSeparatorAdded(int offset, int len)
        {
            if (_textBox == null)
                return false;
            if (string.IsNullOrEmpty(_textBox.Text) || len == 0)
                return false;
            if (offset > _textBox.Text.Length || offset + len > _textBox.Text.Length)
                return false;
            string word = _textBox.Text.Substring(offset, len);
            return word.Any(c => char.IsPunctuation(c) || char.IsSeparator(c) || char.IsControl(c));    
        }
        #endregion    
    }
}

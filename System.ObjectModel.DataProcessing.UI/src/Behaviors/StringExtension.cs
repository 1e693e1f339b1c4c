/*
 * Word-scanning helpers for the spell-check behavior. A word is a run of characters that are
 * neither whitespace nor punctuation, and words are numbered from 0 in text order. GetWordIndex
 * maps a caret position to the number of the word it touches, or -1 between words. GetWordByIndex
 * turns that number back into the word and its start position as a WordInfo, whose Key matches the
 * format of the behavior's error keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace System.ObjectModel.DataProcessing.UI.Behaviors
{
    public static class StringExtension
    {
        /// <summary>
        /// Удалить все повторяющиеся пробелы
        /// </summary>
        public static string RemoveDoubleSpace(this string text)
        {
            // Repeats until no pair of spaces remains, since one Replace pass halves a run: four
            // spaces become two, then one. Only the space character is collapsed, not tabs or
            // other whitespace.
            string dSpace = "  ";
            string space = " ";
            while (text.Contains(dSpace))
            {
                text = text.Replace(dSpace, space);
            }
            return text;
        }
        public static bool CheckIsWordSplitter(char c)
        {
            // Whitespace and punctuation both end a word, so "it's" splits into two words.
            return char.IsWhiteSpace(c) || char.IsPunctuation(c);
        }
        public static int GetWordCount(this string text)
        {
            int wordCount = 0;
            char currChar;
            char prevChar = ' ';

            for (int i = 0; i < text.Length; i++)
            {
                currChar = text[i];

                // A word is counted when a splitter follows a non-splitter; the final word is
                // counted below if the text does not end in a splitter. Example: "hi, there" gives
                // 2.
                if (CheckIsWordSplitter(currChar) && !CheckIsWordSplitter(prevChar))
                {
                    wordCount++;
                }
                prevChar = currChar;
            }
            if (text.Length > 0 && !CheckIsWordSplitter(text[text.Length - 1]))
                wordCount++;
            return wordCount;
        }
        /// <summary>
        /// Определить позицию слова по заданному индексу
        /// </summary>
        public static int GetWordIndex(this string text, int caretIndex)
        {
            int wordIndex = 0;
            char currChar;
            char prevChar = ' ';
            int i = 0;
            int actualLength = text.Length;
            // Only characters up to and including the one at the caret are scanned; a caret at or
            // past the end scans the whole text.
            if (caretIndex < text.Length)
                actualLength = caretIndex + 1;

            for (i = 0; i < actualLength; i++)
            {
                currChar = text[i];
                
                if (CheckIsWordSplitter(currChar) && !CheckIsWordSplitter(prevChar))
                {
                    wordIndex++;
                }
                prevChar = currChar;
            }
            
            if (i > 0 && !CheckIsWordSplitter(text[i - 1]))
                wordIndex++;

            // A caret right after a word character belongs to that word, so a caret at the end of
            // a word still reports it.
            if (caretIndex > 0 && !CheckIsWordSplitter( text[caretIndex-1]))
                return wordIndex - 1;
            
            // Otherwise a splitter at the caret means the caret is between words. Examples for "ab
            // cd": caret 2 gives 0, caret 3 or 4 gives 1; for "a  b", caret 2 gives -1.
            if (i>0 && CheckIsWordSplitter(text[i - 1]))
                return -1;

            return wordIndex-1;
        }
        /// <summary>
        /// Получить информацию о слове по индексу слова в обрабатываемой строке
        /// </summary>
        /// <param name="text">строка</param>
        /// <param name="wordIndex">индекс слова в строке</param>
        /// <returns>Информация о слове; null - слов не найдено</returns>
        public static WordInfo GetWordByIndex(this string text, int wordIndex)
        {
            if (wordIndex == -1)
                return null;
            int actualIndex = 0;
            char currChar;
            char prevChar = ' ';
            int i = 0;
            StringBuilder word = new StringBuilder();

            for (i = 0; i < text.Length; i++)
            {
                currChar = text[i];

                // Word characters are collected until a splitter ends the word; the buffer is then
                // returned if its number matches, or cleared otherwise.
                if (!CheckIsWordSplitter(currChar))
                    word.Append(currChar);

                if (CheckIsWordSplitter(currChar) && !CheckIsWordSplitter(prevChar))
                {
                    actualIndex++;
                    if (wordIndex == actualIndex-1)
                    {
                        string resWord = word.ToString();
                        // i is the splitter's position, so the word started at i minus its length.
                        // Example: word 0 of "ab cd" returns "ab" at Start 0.
                        return new WordInfo() { Word = resWord, Start = i - resWord.Length };
                    }
                    else
                    {

                        string wrd = word.ToString();
                        if (wrd.Length > 0)
                            word.Remove(0,wrd.Length);
                    }
                }
                prevChar = currChar;
            }
            if (text.Length > 0 && !CheckIsWordSplitter(text[text.Length - 1]))
                actualIndex++;
            // The last word, ending at the text end, is handled after the loop, where i equals the
            // text length: word 1 of "ab cd" gives "cd" at Start 3. A number beyond the last word
            // returns null.
            if (wordIndex == actualIndex - 1)
            {
                string resWord = word.ToString();
                return new WordInfo() { Word = resWord, Start =  i - resWord.Length };
            }
            return null;
        }
    }
    public class WordInfo
    {
        public int Start { get; set; }
        public string Word { get; set; }
        /// <summary>
        /// Same Start_Length_Word format as SpellError.Key, which the join in spellCheck relies on.
        /// </summary>
        public string Key
        {
            get { return string.Format("{0}_{1}_{2}", Start, Word.Length, Word); }
        }
    }
}

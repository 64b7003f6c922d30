// Stand-in for System.Speech.Recognition, not the speech engine: only the members that at_speach
// calls. Its default audio device is standard input, each line one heard phrase.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace System.Speech.Recognition
{
    public class SemanticResultValue
    {
        internal string phrase;

        public SemanticResultValue(string phrase, object value)
        {
            this.phrase = phrase;
        }
    }

    public class Choices
    {
        internal List<string> phrases = new List<string>();

        public void Add(SemanticResultValue value)
        {
            phrases.Add(value.phrase);
        }
    }

    public class GrammarBuilder
    {
        internal List<string> phrases = new List<string>();

        public void Append(Choices alternateChoices)
        {
            phrases.AddRange(alternateChoices.phrases);
        }
    }

    public class Grammar
    {
        internal List<string> phrases;

        public Grammar(GrammarBuilder builder)
        {
            phrases = builder.phrases;
        }
    }

    public class RecognitionResult
    {
        public string Text;
    }

    public class SpeechRecognitionEngine
    {
        List<Grammar> grammars = new List<Grammar>();
        TextReader input;
        Task<string> reading;

        public void LoadGrammar(Grammar grammar)
        {
            grammars.Add(grammar);
        }

        public void SetInputToDefaultAudioDevice()
        {
            input = Console.In;
        }

        /// <summary>
        /// Hears the next phrase: a result when a loaded grammar holds it, else null, and null at
        /// the end of input or when no line comes in initialSilenceTimeout; that line is then
        /// heard by the next call.
        /// </summary>
        public RecognitionResult Recognize(TimeSpan initialSilenceTimeout)
        {
            if (reading == null)
            {
                reading = Task.Run(() => input.ReadLine());
            }
            if (!reading.Wait(initialSilenceTimeout))
            {
                return null;
            }
            string heard = reading.Result;
            reading = null;
            foreach (Grammar grammar in grammars)
            {
                if (heard != null && grammar.phrases.Contains(heard.Trim()))
                {
                    RecognitionResult result = new RecognitionResult();
                    result.Text = heard.Trim();
                    return result;
                }
            }
            return null;
        }
    }
}

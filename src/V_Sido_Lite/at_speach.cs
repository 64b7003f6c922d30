using System;
using System.Linq;
using System.Speech.Recognition;

namespace V_Sido_Lite
{
    class at_speach
    {


        public static SpeechLib.SpVoice VoiceSpeeach = null; //合成音声用
        public static bool speach_initialised = false; //初期化チェック用

        //音声認識用
        public static bool recog_initialised = false;
        public static SpeechRecognitionEngine sre;

        /// <summary>
        /// The greeting is only heard when a Japanese voice was found, and it blocks until speaking
        /// ends.
        /// </summary>
        public static void init(string[] recog_words)
        {

            {
                InitSpeech();
                InitSpeechRecognize(recog_words);
                StartSpeech("おはなししてください");

            }
        }

        /// <summary>
        /// 音声認識用の初期化処理
        /// 関数内部で、recog_wordsを参照しているので
        /// 認識単語リストを作成してから実行！
        /// </summary>
        public static void InitSpeechRecognize( String[] recog_words )
        {
            //認識するものを作る
            sre = new SpeechRecognitionEngine();
            //リストからChoiceを作成。
            Choices ch = new Choices();

            foreach (string r in recog_words)
            {
                // Each word is also its own semantic value, so the recognised text equals the
                // listed word.
                ch.Add(new SemanticResultValue(r, r));
            }

            GrammarBuilder gb = new GrammarBuilder();
            gb.Append(ch);
            // 作成したGrammarBuilderから、Grammarオブジェクトを作成
            Grammar gram = new Grammar(gb);

            //作成したGrammarを音声認識エンジンに渡す
            sre.LoadGrammar(gram);

            //録音デバイスの指定
            sre.SetInputToDefaultAudioDevice();



            System.Console.WriteLine("認識処理開始・・・");
            recog_initialised = true;
        }

        /// <summary>
        /// 合成音声用の初期化処理
        /// </summary>
        public static void InitSpeech()
        {
            //Voice を初期化する
            VoiceSpeeach = new SpeechLib.SpVoice(); //  デフォルトで、システム音声

            //日本語で記述されている合成音声を使用。
            //日本語合成に使用されている合成音声の列挙
            bool found = false;
            foreach (SpeechLib.SpObjectToken obj in VoiceSpeeach.GetVoices("", ""))
            {
                string lan = obj.GetAttribute("Language");
                // The first installed voice whose Language attribute is exactly "411" wins.
                if (lan == "411") //411は日本語の合成音声の言語タグ。
                {
                    VoiceSpeeach.Voice = obj; //使用対象音声を変更
                    found = true;
                    break;
                }
            }
            //日本語の合成音声が無い場合の対応。
            if (found == false)
            {
                Console.WriteLine("日本語合成音声が利用できません。\r\n日本語合成音声 MSSpeech_TTS_ja-JP_Haruka をインストールしてください。\r\n");
                // speach_initialised stays false here, so StartSpeech, StartSpeechAsync and
                // IsSpeaking do nothing until a Japanese voice exists.
                return;
            }


            speach_initialised = true;

        }

        /// <summary>
        /// 認識開始
        /// timeoutは秒。
        /// </summary>
        public static string StartRecognition( int timeout )
        {
            if (recog_initialised == false)
            {
                // The caller gets this text in place of a recognised word, so it should not appear
                // in the word list.
                return "未初期化";
            }

            String txt = "";

            try
            {
                //テキストを取得します
                RecognitionResult rr = sre.Recognize(TimeSpan.FromSeconds(timeout));
                // Recognize() blocks until a phrase is heard, input ends or timeout seconds pass in
                // silence, and returns null when nothing matched; rr.Text then throws and the
                // catch below answers "え？".
                txt = rr.Text;
            }
            catch (NullReferenceException)
            {
                return "え？";
            }

            return txt;
        }

        /// <summary>
        /// 合成音声
        /// </summary>
        /// <param name="txt"></param>
        public static void StartSpeech(string txt)
        {
            if (speach_initialised == false)
            {
                return; //初期化されていないので、実行しない
            }
            // A prompt that arrives while another is being spoken is dropped, not queued.
            if (VoiceSpeeach.Status.RunningState == SpeechLib.SpeechRunState.SRSEIsSpeaking)
            {
                return; //読み上げ中はスキップ
            }

            // The text is sent with SVSFIsXML, so any markup characters in txt are read as SAPI
            // XML and not spoken literally.
            VoiceSpeeach.Speak("<volume level=\"150\">" + txt + "</volume>", SpeechLib.SpeechVoiceSpeakFlags.SVSFlagsAsync | SpeechLib.SpeechVoiceSpeakFlags.SVSFIsXML);

            // Waits first for speaking to begin, because the async Speak call returns before
            // output starts; without this loop the next loop could see "not speaking" and exit at
            // once. A text so short that it is done before it is seen speaking ends the wait too.
            while (VoiceSpeeach.Status.RunningState != SpeechLib.SpeechRunState.SRSEIsSpeaking
                && VoiceSpeeach.Status.RunningState != SpeechLib.SpeechRunState.SRSEDone)
            {

            }
            while (VoiceSpeeach.Status.RunningState == SpeechLib.SpeechRunState.SRSEIsSpeaking)
            {

            }
        }

        //合成音声非同期
        public static void StartSpeechAsync(String txt)
        {
            if (speach_initialised == false)
            {
                return; //初期化されていないので、実行しない
            }

            if (VoiceSpeeach.Status.RunningState == SpeechLib.SpeechRunState.SRSEIsSpeaking)
            {
                return; //読み上げ中はスキップ
            }

            VoiceSpeeach.Speak("<volume level=\"150\">" + txt + "</volume>", SpeechLib.SpeechVoiceSpeakFlags.SVSFlagsAsync | SpeechLib.SpeechVoiceSpeakFlags.SVSFIsXML);
        }

        public static bool IsSpeaking()
        {
            // Also reports false when speech was never initialised.
            if (speach_initialised == false)
            {
                return false; //初期化されていないので、実行しない
            }
            if (VoiceSpeeach.Status.RunningState == SpeechLib.SpeechRunState.SRSEIsSpeaking)
            {
                return true; //読み上げ中は
            }
            return false;
        }
    }
}

using System;
using System.Globalization;
using System.Linq;
using System.Speech.Recognition;
using Serilog;

namespace OpenSesameApp
{
    /// <summary>
    /// Listens on the default microphone for five spoken commands and raises one event per
    /// command. The events are raised on the thread that created the manager (System.Speech posts
    /// them to that thread's synchronization context), here the UI thread.
    /// </summary>
    class VoiceCommandsManager
    {
        private const string StartPhrase = "start sesame";
        private const string RepositionPhrase = "reposition sesame";
        private const string StopPhrase = "stop sesame";
        private const string PausePhrase = "pause sesame";
        private const string ResumePhrase = "resume sesame";

        // With a grammar of only five phrases almost any speech matches one of them, so weakly
        // matched results are ignored.
        private const float MinConfidence = 0.7f;

        public event Action startSesameCommandRecognized;
        public event Action sesameRespoitionCommandRecognized;
        public event Action stopSesameCommandRecognized;
        public event Action pauseSesameCommandRecognized;
        public event Action resumeSesameCommandRecognized;

        private readonly SpeechRecognitionEngine recognitionEngine;
        private bool isListening = false;

        public VoiceCommandsManager()
        {
            this.recognitionEngine = new SpeechRecognitionEngine(findRecognizer());
            Choices commands = new Choices(StartPhrase, RepositionPhrase, StopPhrase, PausePhrase, ResumePhrase);
            GrammarBuilder grammarBuilder = new GrammarBuilder(commands);
            grammarBuilder.Culture = this.recognitionEngine.RecognizerInfo.Culture;
            this.recognitionEngine.LoadGrammar(new Grammar(grammarBuilder));
            this.recognitionEngine.SpeechRecognized += this.recognitionEngine_SpeechRecognized;
        }

        /// <summary>
        /// True when an English recognizer is installed and a microphone is available; otherwise
        /// error says why.
        /// </summary>
        public static bool isSpeechRecognitionSupported(out SpeechRecognitionError error)
        {
            try
            {
                RecognizerInfo recognizer = findRecognizer();
                if (recognizer == null)
                {
                    error = SpeechRecognitionError.LanguageNotSupported;
                    return false;
                }
                using (SpeechRecognitionEngine engine = new SpeechRecognitionEngine(recognizer))
                {
                    // Throws InvalidOperationException when there is no audio input device.
                    engine.SetInputToDefaultAudioDevice();
                }
                error = SpeechRecognitionError.NoError;
                return true;
            }
            catch (InvalidOperationException e)
            {
                Log.Warning(e, "No microphone for voice commands");
                error = SpeechRecognitionError.NoMicrophone;
                return false;
            }
            catch (Exception e)
            {
                Log.Warning(e, "Speech recognition not available");
                error = SpeechRecognitionError.GeneralError;
                return false;
            }
        }

        public void startVoiceRecognition()
        {
            if (this.isListening)
                return;
            this.recognitionEngine.SetInputToDefaultAudioDevice();
            this.recognitionEngine.RecognizeAsync(RecognizeMode.Multiple);
            this.isListening = true;
        }

        public void stopVoiceRecognition()
        {
            if (!this.isListening)
                return;
            this.recognitionEngine.RecognizeAsyncCancel();
            this.isListening = false;
        }

        /// <summary>
        /// The commands are English phrases: the recognizer of the current UI culture when it is
        /// English, else any installed English recognizer, else null.
        /// </summary>
        private static RecognizerInfo findRecognizer()
        {
            var englishRecognizers = SpeechRecognitionEngine.InstalledRecognizers()
                .Where(r => r.Culture.TwoLetterISOLanguageName == "en")
                .ToList();
            return englishRecognizers.FirstOrDefault(r => r.Culture.Equals(CultureInfo.CurrentUICulture))
                ?? englishRecognizers.FirstOrDefault();
        }

        private void recognitionEngine_SpeechRecognized(object sender, SpeechRecognizedEventArgs e)
        {
            if (e.Result.Confidence < MinConfidence)
                return;

            Log.Information("Voice command recognized: {0} ({1})", e.Result.Text, e.Result.Confidence);
            switch (e.Result.Text)
            {
                case StartPhrase:
                    this.startSesameCommandRecognized?.Invoke();
                    break;
                case RepositionPhrase:
                    this.sesameRespoitionCommandRecognized?.Invoke();
                    break;
                case StopPhrase:
                    this.stopSesameCommandRecognized?.Invoke();
                    break;
                case PausePhrase:
                    this.pauseSesameCommandRecognized?.Invoke();
                    break;
                case ResumePhrase:
                    this.resumeSesameCommandRecognized?.Invoke();
                    break;
            }
        }
    }
}

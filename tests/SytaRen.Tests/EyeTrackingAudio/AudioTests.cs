/*
 * Covers the audio code. WAV bytes written by SaveWav are read back with NAudio and compared with
 * the clip's samples. AudioClipLibrary's letter-sound lookup is driven by a TSV mapping placed in
 * its private field before Awake. UnityAudioCapture is built through a container bound as
 * DRASATORInstaller binds it, once with MicrophoneFactory.Custom and once with FakeMicrophone.
 * Each test resets EngineLoop first, so state left by earlier tests in the collection does not
 * carry over.
 */
using System;
using System.IO;
using System.Linq;
using NAudio.Wave;
using SytaRen.Audio;
using SytaRen.Screen;
using SytaRen.Services;
using SytaRen.Unity;
using SytaRen.Web;
using UnityEngine;
using Xunit;
using Zenject;

namespace SytaRen.Tests.EyeTrackingAudio
{
    [Collection("EngineLoop")]
    public class AudioTests
    {
        [Theory]
        [InlineData(1, 22050)]
        [InlineData(2, 44100)]
        public void WavBytesParseBackToTheClipsSamples(int channels, int rate)
        {
            EngineLoop.Reset();
            int frames = 300;
            // Sine values scaled by 0.8 stay inside the sample range; samples 0 and 1 are then set
            // to exactly 1 and -1, so the conversion is tested at both full-scale ends.
            var samples = Enumerable.Range(0, frames * channels).Select(i => (float)Math.Sin(i * 0.05) * 0.8f).ToArray();
            samples[0] = 1f;
            samples[1] = -1f;
            var clip = AudioClip.Create("test", frames, channels, rate, false);
            clip.SetData(samples, 0);

            byte[] wav = SaveWav.ToWavBytes(clip);

            using (var reader = new WaveFileReader(new MemoryStream(wav)))
            {
                Assert.Equal(WaveFormatEncoding.Pcm, reader.WaveFormat.Encoding);
                Assert.Equal(16, reader.WaveFormat.BitsPerSample);
                Assert.Equal(channels, reader.WaveFormat.Channels);
                Assert.Equal(rate, reader.WaveFormat.SampleRate);
                // SampleCount counts frames per channel, so it equals frames for both mono and
                // stereo.
                Assert.Equal(frames, reader.SampleCount);
                var provider = reader.ToSampleProvider();
                var read = new float[samples.Length];
                Assert.Equal(samples.Length, provider.Read(read, 0, read.Length));
                // The tolerance of 1/16000 is about two 16-bit quantisation steps of 1/32768 each,
                // which leaves room for rounding on the way in and on the way out.
                for (int i = 0; i < samples.Length; i++)
                    Assert.Equal(samples[i], read[i], 1f / 16000);
            }
        }

        [Fact]
        public void LetterSoundsAreLookedUpInTheTsvFile()
        {
            EngineLoop.Reset();
            string folder = "LetterSoundTest" + Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(Path.Combine(Resources.RootPath, folder));
            // The file has a header row and two rows for "a". The asserts below show that the
            // first "a" row is used and that the folder and file extension in the value are
            // dropped.
            File.WriteAllText(Path.Combine(Resources.RootPath, folder, "mapping.tsv"), "lyd\tfil\na\tSounds/a_lyd.wav\nsj\tsj.mp3\na\tandet.wav");
            var mapping = Resources.Load<TextAsset>(folder + "/mapping");
            // The folder is deleted straight after loading, and the asset is still used below, so
            // its text is already held in memory and no file is left for later tests.
            Directory.Delete(Path.Combine(Resources.RootPath, folder), true);

            // The mapping is a serialized field of the prefab, so it is set before Awake runs.
            var go = new GameObject("library");
            // An inactive object does not run Awake when the component is added; Awake waits for
            // SetActive(true) below.
            go.SetActive(false);
            var library = go.AddComponent<AudioClipLibrary>();
            typeof(AudioClipLibrary).GetField("soundFileMapping", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .SetValue(library, mapping);
            go.SetActive(true);

            Assert.Equal("Audio/LetterSounds/a_lyd", library.GetLetterSoundPath("a"));
            Assert.Equal("Audio/LetterSounds/sj", library.GetLetterSoundPath("sj"));
            // A letter that is not in the mapping gives the bare folder prefix, not null.
            Assert.Equal("Audio/LetterSounds/", library.GetLetterSoundPath("x"));
            Assert.Null(library.GetSoundClip("Audio/LetterSounds/none"));
        }

        /// <summary>
        /// UnityAudioCapture bound as DRASATORInstaller binds it; the toast is a recording stand-in.
        /// </summary>
        private static (UnityAudioCapture, IToast) MakeCapture(bool fakeMicrophone)
        {
            EngineLoop.Reset();
            var container = new DiContainer();
            container.Bind<Configuration>().FromNew().AsSingle();
            container.Bind<IUnityRunner>().To<UnityRunner>().FromNewComponentOnNewGameObject().AsSingle();
            container.Bind<EventManager>().FromNewComponentOnNewGameObject().AsSingle();
            // IServerAPI and IToast come from StandIn.Of, which records calls. The toast is kept
            // so StandIn.CallsOn can show what the capture displayed.
            container.Bind<IServerAPI>().FromResolveGetter<DiContainer>(_ => StandIn.Of<IServerAPI>()).AsSingle();
            container.Bind<DRASATORRaygun>().FromNewComponentOnNewGameObject().AsSingle();
            var toast = StandIn.Of<IToast>();
            container.Bind<IToast>().FromResolveGetter<DiContainer>(_ => toast).AsSingle();
            if (fakeMicrophone)
                container.Bind<IMicrophone>().To<FakeMicrophone>().AsSingle();
            else
                container.Bind<IMicrophone>().FromFactory<MicrophoneFactory.Custom>().AsSingle();
            container.Bind<IAudioCapture>().To<UnityAudioCapture>().FromNewComponentOnNewGameObject().AsSingle();
            return ((UnityAudioCapture)container.Resolve<IAudioCapture>(), toast);
        }

        [Fact]
        public void WithoutAMicrophoneNothingIsRecordedAndTheUserIsTold()
        {
            var (capture, toast) = MakeCapture(fakeMicrophone: false);

            capture.StartRecording();
            // One loop step lets work scheduled by StartRecording run before StopRecording is
            // called.
            EngineLoop.Step();
            capture.StopRecording();

            // Exactly one toast is shown, with the key error.nomicrophone and true as its second
            // argument. Because nothing was recorded, the times and the clip are null and the
            // recorder name is "None".
            var shown = Assert.Single(StandIn.CallsOn(toast));
            Assert.Equal("Show", shown.Method);
            Assert.Equal("error.nomicrophone", shown.Args[0]);
            Assert.Equal(true, shown.Args[1]);
            Assert.Null(capture.GetStartTime());
            Assert.Null(capture.GetEndTime());
            Assert.Null(capture.TryGetAudioClip());
            Assert.Equal("None", capture.GetAudioRecorder());
            Assert.Contains("No microphone found.", capture.GetLog());
        }

        [Fact]
        public void AMicrophoneNotToBeUsedIsNotTried()
        {
            var (capture, toast) = MakeCapture(fakeMicrophone: true);

            capture.StartRecording();
            capture.StopRecording();

            // With FakeMicrophone, no toast appears and the log stays empty, so the device is
            // skipped rather than tried and reported as failing.
            Assert.Empty(StandIn.CallsOn(toast));
            Assert.Equal("", capture.GetLog());
            Assert.Null(capture.TryGetAudioClip());
        }
    }
}

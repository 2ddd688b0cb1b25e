using System;
using System.Collections.Generic;
using System.Linq;
using SytaRen.Help;
using SytaRen.TransferModel.Planning;
using Zenject;

namespace SytaRen
{
    /// <summary>
    /// Creates the reading help of a help type, or null for a type that has no help class.
    /// </summary>
    public class ReadingHelpFactory : PlaceholderFactory<ReadingHelpType, ReadingHelp>
    {
        /// <summary>
        /// One new help of every type that has a help class, in the order of the enum.
        /// </summary>
        public IEnumerable<ReadingHelp> CreateAll()
        {
            return Enum.GetValues(typeof(ReadingHelpType)).Cast<ReadingHelpType>()
                .Select(Create)
                .Where(h => h != null)
                .ToList();
        }

        public class Custom : IFactory<ReadingHelpType, ReadingHelp>
        {
            [Inject]
            public DiContainer Container { private get; set; }

            public ReadingHelp Create(ReadingHelpType helpType)
            {
                // Instantiated through the container so the helps get their injected services.
                switch (helpType)
                {
                    case ReadingHelpType.Word:
                        return Container.Instantiate<WordHelp>();
                    case ReadingHelpType.Syllables:
                        return Container.Instantiate<SyllablesHelp>();
                    case ReadingHelpType.Audio:
                        return Container.Instantiate<AudioHelp>();
                    case ReadingHelpType.Definitions:
                        return Container.Instantiate<DefinitionsHelp>();
                    case ReadingHelpType.SignLanguage:
                        return Container.Instantiate<SignLanguageHelp>();
                    case ReadingHelpType.Gender:
                        return Container.Instantiate<GenderHelp>();
                    default:
                        return null;
                }
            }
        }
    }
}

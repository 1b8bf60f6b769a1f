/*
 * Builds books from every JSON file under content/books, turning each DTO into BookData whose flat
 * page list is assembled in reading order. The list is an optional front-credits license page,
 * then one page per DTO page (a word list expands into one page per word), then an optional
 * license page. Word pages resolve their words through WordContentProvider, whose own GetContent
 * loads words (and phonics) on first use, so loading books also pulls those in. Books are keyed by
 * BookId, and two files with the same id make ToDictionary throw.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.Programme.Provider;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.ReadingContent
{
        public class BookContentProvider : BaseReadingContentProvider<BookData>, IProgrammeResettableProvider
        {
            [Inject]
            private readonly PersistentContentService contentService;
            [Inject]
            private readonly WordContentProvider wordContentProvider;

            protected override Dictionary<string, BookData> CreateContentDictionary()
            {
                // Each path is read and converted in the Select, so every book file is parsed once
                // per load.
                var allFilePaths = contentService.GetAllFileFullPaths("content", "books", "*.json");

                return allFilePaths
                    .Select(path =>
                    {
                        var content = contentService.LoadJson<BookDto>(path);
                        return BookDtoToData(content);

                    })
                    .ToDictionary(book => book.BookId);
            }

            private BookData BookDtoToData(BookDto dto)
            {
                var bookData = new BookData()
                {
                    BookId = dto.BookId,
                    FrontCredits = dto.FrontCredits,
                    BackCredits = dto.BackCredits,
                    BookType = dto.BookType,
                    CoverIllustration = dto.CoverIllustration,
                    CoverAudio = dto.CoverAudio,
                    License = dto.License,
                    Title = dto.Title,
                    Pages = ComposePages(dto).ToList(),
                };
                
                return bookData;
            }
            
            /// <summary>
            /// Pages are appended in order, so the index in the returned list is the page's
            /// position in the book.
            /// </summary>
            private IEnumerable<BookData.BasePage> ComposePages(BookDto bookDto)
            {
                var pages = new List<BookData.BasePage>();
                // An empty or null FrontCredits adds no opening page, so the first content page
                // becomes page zero.
                if (!string.IsNullOrEmpty(bookDto.FrontCredits))
                {
                    pages.Add(new BookData.PageLicense()
                    {
                        LicenseUpperText = bookDto.FrontCredits
                    });
                }

                // Each DTO page is dispatched on its runtime type to the matching PageDtoToData
                // overload.
                foreach (var basePageDto in bookDto.Pages)
                {
                    switch (basePageDto)
                    {
                        case BookDto.PageTextDto textDto:
                            pages.Add(PageDtoToData(textDto));
                            break;
                        case BookDto.DoubleTextDto doubleTextDto:
                            pages.Add(PageDtoToData(doubleTextDto));
                            break;
                        case BookDto.PageQuestionDto pageQuestionDto:
                            pages.Add(PageDtoToData(pageQuestionDto));
                            break;
                        case BookDto.PageSoundButtonDTO pageSoundButtonDTO:
                            pages.Add(PageDtoToData(pageSoundButtonDTO));
                            break;
                        // AddRange, because one word-list DTO can yield any number of pages,
                        // including none.
                        case BookDto.PageWordListDTO pageWordListDto:
                            pages.AddRange(PageDtoToData(pageWordListDto));
                            break;
                        // Unrecognised page types are logged and dropped, so later pages shift
                        // forward by one.
                        default:
                            Debug.LogWarning($"Unhandled page dto with id: ${basePageDto.Id}");
                            break;
                    }
                }

                // The license text goes on a separate closing page, placed after all content
                // pages.
                if (!string.IsNullOrEmpty(bookDto.License))
                {
                    pages.Add(new BookData.PageLicense()
                    {
                        LicenseBottomText = bookDto.License
                    });
                }
                return pages;
            }
                
            private BookData.BasePage PageDtoToData(BookDto.PageTextDto dto)
            {
                return new BookData.PageText()
                {
                    Id = dto.Id,
                    Audio = dto.Audio,
                    Illustration = dto.Illustration,
                    Text = dto.Text
                };
            }

            private BookData.BasePage PageDtoToData(BookDto.DoubleTextDto dto)
            {
                return new BookData.DoubleText()
                {
                    FirstText = dto.FirstText,
                    SecondText = dto.SecondText,
                    FirstAudio = dto.FirstAudio,
                    SecondAudio = dto.SecondAudio
                };
            }

            private BookData.BasePage PageDtoToData(BookDto.PageQuestionDto dto)
            {
                var page = new BookData.PageQuestion()
                {
                    Id = dto.Id,
                    Text = dto.Text
                };

                // The page is created before its answers so that each answer can hold a
                // back-reference to its own question.
                page.Answers = dto.Answers.Select(answerDto => new BookData.PageQuestion.Answer()
                {
                    Text = answerDto.Text,
                    IsCorrect = answerDto.IsCorrect,
                    Question = page
                }).ToList();

                return page;
            }

            /// <summary>
            /// Produces one PageWordList per word reference, all sharing the DTO's Id. Three
            /// references give three pages. A null DTO or word list gives an empty list, and an
            /// unknown word id gives a page whose Word is null. The lazy Select is enumerated
            /// immediately by AddRange in ComposePages.
            /// </summary>
            private IEnumerable<BookData.BasePage> PageDtoToData(BookDto.PageWordListDTO dto)
            {
                return (IEnumerable<BookData.BasePage>) dto?.Words?.Select(wordReference => new BookData.PageWordList
                {
                    Id = dto.Id,
                    Word = wordContentProvider.GetContent(wordReference.WordId),
                }) ?? new List<BookData.BasePage>();
            }

            private BookData.BasePage PageDtoToData(BookDto.PageSoundButtonDTO dto)
            {
                return new BookData.PageSoundButton { Id = dto.Id, };
            }
        }
}

using System;
using Alvotor.Utilities.MediaIDServices.DeductionTools;
using Alvotor.Utilities.MediaIDServices.TheMovieDB;

namespace Example
{
    /// <summary>
    /// Deduces a title from a video file name, then looks it up at The Movie Database.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Example.exe VIDEO_FILE_NAME");
                return 2;
            }

            string title;
            bool isTV;
            int year, season, firstEpisode, lastEpisode;
            DeductionTool_ForFiles.Deduce_FromFileName(args[0], out title, out isTV, out year, out season, out firstEpisode, out lastEpisode);

            if (isTV)
                Console.WriteLine("Title: " + title + ", season " + season + ", episodes " + firstEpisode + " to " + lastEpisode);
            else
                Console.WriteLine("Title: " + title + ", year " + year);

            foreach (var movie in new TmdbAPI().Search(title))
            {
                Console.WriteLine(movie.Id + "  " + movie.Name + "  " + movie.Released);
            }
            return 0;
        }
    }
}

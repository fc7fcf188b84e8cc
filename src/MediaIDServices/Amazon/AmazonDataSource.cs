namespace Alvotor.Utilities.MediaIDServices.Amazon
{
   /// <summary>
   /// The regions whose hosts AmazonDataSourceHelper.ToAddress lists.
   /// </summary>
   public enum AmazonDataSource
   {
      US,
      JP,
      UK,
      DE,
      FR,
      CA
   }
}

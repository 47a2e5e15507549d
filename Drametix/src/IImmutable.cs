namespace Drametix
{
   /// <summary>
   /// Marks a type whose instances never change once constructed.
   /// </summary>
   public interface IImmutable
   {
   }
}

/*
 * Lists the element kinds the print utilities handle, from text to circles.
 */
namespace BelmeDex.PrintUtils
{
    public enum TypeEnum
    {
        text,
        line,
        barcode,
        image,
        circle
    }
}

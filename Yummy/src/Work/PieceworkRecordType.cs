/*
 * Piecework record kinds; with no explicit values, Standard is 0 and RowDependent is 1.
 */
namespace Yummy.Work;
public enum PieceworkRecordType
{
    Standard,
    RowDependent
}

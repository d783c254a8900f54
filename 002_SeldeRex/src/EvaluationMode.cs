/*
 * Declares two evaluation modes, OnValueChange and Scheduled, with underlying values 0 and 1.
 */
namespace SeldeRex;

public enum EvaluationMode
{
    OnValueChange,
    Scheduled
}

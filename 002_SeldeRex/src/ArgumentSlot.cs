using Gemstone.Numeric.EE;

namespace SeldeRex;

/// <summary>
/// Direction of the data point in the inputObject arrays for a given calc type.
///
/// <para>Data point directions are specific to which calc algorithm is being ran.</para>
/// </summary>
public enum SlotDirection
{
    /// <summary>
    /// Indicates the slot's data point is a calc input.
    /// </summary>
    Input,

    /// <summary>
    /// Indicates the slot's data point is a calc result output.
    /// </summary>
    Output
}

/// <summary>
/// Hard fixed-function slot classification used as a safety-rail check after the
/// directory tables are generated and at startup.
///
/// <para>CIM Direction (and the optional default Reading ParameterType) is the
/// authoritative runtime source of each slot's direction and signal type. This
/// role merely confirms a slot is of the known expected shape for this calc
/// class (e.g. that ARG2 is always the Output of a repeated-input calc), so a
/// wrongly-authored slot such as a subtrahend still named as Output is caught by
/// name-derived validation at startup rather than silently running wrong.</para>
/// </summary>
public enum SlotArityRole
{
    /// <summary>
    /// Indicates the slot is a standard input argument.
    /// </summary>
    Fixed,

    /// <summary>
    /// Indicates the slot is a repeatable input argument (arity 1..N).
    /// </summary>
    Repeatable,

    /// <summary>
    /// Indicates the slot is an input argument with a different role from the repeatable inputs (e.g. SUBTRACT/MULTIPLY's ARG1).
    /// </summary>
    Distinguished, 

    /// <summary>
    /// Indicates the slot is the fixed calc result output.
    /// </summary>
    Output
}

/// <summary>
/// One index-parameterized argument slot, keyed by its on-the-wire
/// (CIMSlot, Direction) rather than by a hard-coded ARG name.
///
/// <para>CIM Direction (and the optional default Reading ParameterType) is the
/// authoritative source of this slot's direction and signal type; ShortToken/RoleName
/// are only used to build the CalcDirectory extended-line identifier. SignalType here
/// only disambiguates Status/Analog on the wire.</para>
/// </summary>
/// <param name="CIMSlot">The 1-based CIM slot number used in the remote identifier (e.g. "3REGEM1".."7REGEM1").</param>
/// <param name="Direction">The slot's direction (Input or Output).</param>
/// <param name="SignalType">The slot's signal type.</param>
/// <param name="Arity">The slot's arity role (safety-rail check).</param>
/// <param name="RoleName">A human-readable lowercase role name (e.g. "addend", "product").</param>
/// <param name="ShortToken">The short uppercase token used in the CalcDirectory remote (e.g. "ADD", "PRD").</param>
public sealed record ArgumentSlot(int CIMSlot, SlotDirection Direction, SignalType SignalType, SlotArityRole Arity, string RoleName, string ShortToken);

/// <summary>
/// An additional parameter specified in ParameterDataObject.AdditionalParameters,
/// keyed by its template Name (e.g. PARMIN1-PARMIN3, PARMOUT1-PARMOUT3) rather than
/// an ARG slot number. Lets data-driven calcs size their input/output measurement
/// arrays from what was actually configured in the database, independent of hard
/// coded fixed-arity models like OES.
/// </summary>
/// <param name="Name">The parameter's template Name from ParameterDataObject.AdditionalParameters.</param>
/// <param name="Direction">The parameter's direction (Input or Output).</param>
/// <param name="SignalType">The parameter's signal type.</param>
/// <param name="PairingCIMSlot">
/// The 1-based CIM slot that pairs with this parameter, or 0 if it does not pair with
/// an ARG slot (e.g. correction/control parameters such as BIAS, CORRECT, NOT IMPLEMENTED Limit
/// and ALARM, which have no corresponding ARG slot).
///
/// <para>Paired PARMIN/PARMOUT params are sorted by this value in the on-the-wire identificator
/// (e.g. 3REGEM1,3REGDB1,4REGEM1,4REGDB2,5REGEM1,5REGDB3).</para>
/// </param>
public sealed record AdditionalParameter(string Name, SlotDirection Direction, SignalType SignalType, int PairingCIMSlot = 0);

/*
 * Lists the seven instruction ops; Scene builds one op definition per member.
 */
namespace Code
{
    public enum InstructionType
    {
        XOR,
        EVICT,
        INV,
        STORE,
        SWEEP,
        MOV,
        ECHO
    }
}

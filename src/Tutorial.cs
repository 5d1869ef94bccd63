/*
 * A named, ordered list of instruction types that InstructionManager turns into fresh instruction
 * instances when the tutorial is loaded.
 */
using System.Collections.Generic;
using System;

public class Tutorial
{
    //constructor
    public Tutorial(string _name, params Type[] _instructions)
    {
        displayName = _name;

        foreach (var instr in _instructions)
        {
            instructionTypes.Add(instr);
        }
        
    }

    public string displayName;

    public List<Type> instructionTypes = new List<Type>();

}

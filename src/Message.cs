/*
 * Declares an empty Message class with no members or behavior.
 */
using Wizards.Messages;

public class Message {

}

/*
 * Explicit codes 0 to 7 for interactive drag actions on schedules, appointments and images.
 */
namespace BLUE.Global.Abstract
{
    public enum UserVisualAction
    { 
        None = 0,
        InsertUserSchedule = 1,
        MoveUserSchedule = 2,
        ScaleUserSchedule = 3,
        InsertAppointment = 4,
        MoveAppointment = 5,
        ScaleAppointment = 6,
        MoveImage = 7
    }
}

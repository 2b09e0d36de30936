/// <summary>
/// Holds achievement identifier strings as named constants, so code refers to each achievement
/// through a field rather than repeating literals.
/// </summary>
public static class GPGConsts
{
    public const string achievement_run = "ACHIEVEMENT_RUN_ID";

    // test achievement
    public const string achievement_test = "ACHIEVEMENT_TEST_ID";

    // play achievement
    public const string achievement_play = "ACHIEVEMENT_PLAY_ID";

    // install achievement
    public const string achievement_install = "ACHIEVEMENT_INSTALL_ID";
    
    // login achievement
    public const string achievement_login = "ACHIEVEMENT_LOGIN_ID";
}

/*
 * Serves only as the home of the BotPlayers enum, which gives each bot player a name as one
 * member; the class has no fields or methods of its own.
 */
using UnityEngine;

public class BotData : MonoBehaviour
{
    #region constants

    #endregion

    #region delegates

    #endregion

    #region events

    #endregion

    #region enums

    /// <summary>
    /// Member order sets the underlying values, counting from 0 at the first member, so inserting
    /// or reordering members shifts what any stored or cast integer refers to.
    /// </summary>
    public enum BotPlayers { Jameson, Kate, Sara, Verena, Rosmina, Jeanny, Luisa, Rayna, Antonia, Doro, Patricija, Francy, Sue, Vinnie, Marie, Chantal, Smoothie, Franky, Jasmin, 
        Susie, Michael, Arthur, Svenja, Will, Belinda, Gloria, Sven, Pepin, Stefania,
        Emanuel, Eddi, Sofia, Mallory, Ertan, Snookie, Augustine, Henny, Pedro, Amelia,
        Nancy, Hector, Pete, Martina, Soeren, Erik, Gerti, Jenny, Josy, Lilli, Marius,
        Marcel, Raphaelle, Katharina, Yvan, Sophie, Silke, Maxi, Claudie, Alex, Jodie,
        Philly, Stefano, Ina, Marina, Mia, Flurry, Christian, Jochen, Stephen, Robbie,
        Johanna, Leonie, Diddy, SecretRose, Danielle, Misha, Anna, Todd, Britta, Andrea,
        Tom, Julio, Julia, Tina, Tamara, Daniel, Patrick, Dory, Erika, Carl, Laura, Lissy,
        Matt, Charles, Mark, Vitaly, Sabine, Franziska, Iggy, Lee, Stefan
    }

    #endregion
}

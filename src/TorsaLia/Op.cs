namespace TorsaLia
{
    /// <summary>
    /// Stored as a byte and numbered by position from NOP = 0. Inserting, removing or reordering a
    /// member renumbers every member after it and changes the meaning of any code already encoded.
    /// Add new opcodes only at the end, and keep the total at 256 or fewer.
    /// </summary>
    public enum Op : byte
    {
        // ============================================================
        //  Operations
        // ============================================================
        NOP,        //    
        /// <summary>
        /// Items before the arrow are taken from the stack, and items after it are pushed.
        /// </summary>
        B_NOT,      //    bool   bool!   -> bool!
        B_AND,      //    bool   bool    -> bool!
        B_OR,       //    bool   bool    -> bool!
        B_XOR,      //    bool   bool    -> bool!
        I_MUL,      //    int    int     -> int
        I_DIV,      //    int    int!    -> int
        I_ADD,      //    int    int     -> int
        I_SUB,      //    int    int     -> int
        I_NEG,      //    int    int!    -> int
        F_MUL,      //    float  float   -> float
        F_DIV,      //    float  float!  -> float
        F_ADD,      //    float  float   -> float
        F_SUB,      //    float  float   -> float
        F_NEG,      //    float  float!  -> float
        S_ADD,      //    string string  -> string
        B_EQ,       //    bool   bool    -> bool!
        I_EQ,       //    int    int     -> bool!
        I_LT,       //    int    int     -> bool!
        I_GT,       //    int    int     -> bool!
        F_EQ,       //    float  float   -> bool!
        F_LT,       //    float  float!  -> bool!
        F_GT,       //    float  float   -> bool!
        S_EQ,       //    string string  -> bool!
        S_LEN,      //    string         -> int
        /// <summary>
        /// This one opcode covers both the one-int and the two-int forms listed here.
        /// </summary>
        S_SUB,      //    string int     -> string
                    //    string int int -> string
        S_TOLOWER,  //    string         -> string
        S_TOUPPER,  //    string         -> string
        S_STARTSWITH, //  string string  -> bool
        S_ENDSWITH,   //  string string  -> bool

        // ============================================================
        //  Constants
        // ============================================================
        B_TRUE,     //                   -> bool
        B_FALSE,    //                   -> bool
        V_NULL,     //                   -> var
        /// <summary>
        /// Carries its int in the instruction itself, where I_CONST, F_CONST and S_CONST carry an
        /// index.
        /// </summary>
        I_U8,       //          <int>    -> int
        I_CONST,    // <I index>         -> int
        F_CONST,    // <I index>         -> float
        S_CONST,    // <I index>         -> string

        // ============================================================
        //  Control
        // ============================================================
        CALL,       // <I index>         -> var?
        RETURN,     //          (var?)   ->
        IF,         // <I offset>  bool! ->
        ELSE,       // <I offset>        ->
        CONTINUE,   //                   ->
        LONG_IF,    // <I count>   bool! ->
        LONG_JUMP,  // <I count>         ->


        // ============================================================
        //  Load
        // ============================================================
        B_LOAD,     // <I offset>        -> bool
        I_LOAD,     // <I offset>        -> int
        F_LOAD,     // <I offset>        -> float
        S_LOAD,     // <I offset>        -> string
        O_LOAD,     // <I offset>        -> object
        A_LOAD,     // <I offset>        -> array
        V_LOAD,     // <I offset>        -> var

        // ============================================================
        //  Store
        // ============================================================
        B_STORE,    // <I offset>  bool  ->
        I_STORE,    // <I offset>  int   ->
        F_STORE,    // <I offset>  float ->
        S_STORE,    // <I offset>  string->
        O_STORE,    // <I offset>  object->
        A_STORE,    // <I offset>  array ->
        V_STORE,    // <I offset>  var   ->

        // ============================================================
        //  Pop
        // ============================================================
        B_POP,      //  bool             ->
        I_POP,      //  int              ->
        F_POP,      //  float            ->
        S_POP,      //  string           ->
        O_POP,      //  object           ->
        A_POP,      //  array            ->
        V_POP,      //  var              ->

        // ============================================================
        //  Dup
        // ============================================================
        B_DUP,      //  bool             -> bool bool
        I_DUP,      //  int              -> int int
        F_DUP,      //  float            -> float float
        S_DUP,      //  string           -> string string
        O_DUP,      //  object           -> object object
        A_DUP,      //  array            -> array array
        V_DUP,      //  var              -> var var

        // ============================================================
        //  To var
        // ============================================================
        B_TO_V,     //  bool             -> var
        I_TO_V,     //  int              -> var
        F_TO_V,     //  float            -> var
        S_TO_V,     //  string           -> var
        O_TO_V,     //  object           -> var
        A_TO_V,     //  array            -> var

        // ============================================================
        //  From var
        // ============================================================
        V_TO_B,     //  var              -> bool
        V_TO_I,     //  var              -> int
        V_TO_F,     //  var              -> float
        V_TO_S,     //  var              -> string
        V_TO_O,     //  var              -> object
        V_TO_A,     //  var              -> array

        // ============================================================
        //  Objects
        // ============================================================
        O_NEW,      //          (key val)x<count> -> object!
        O_GET,      //  object  string            -> var!
        O_SET,      //  object  string    var     -> 
        /// <summary>
        /// Yields an int rather than a bool, unlike the comparison opcodes.
        /// </summary>
        O_HAS,      //  object  string            -> int
        O_DEL,      //  object  string            -> 
        O_KEYS,     //  object                    -> array!

        // ============================================================
        //  Arrays
        // ============================================================
        A_NEW,      //          (var)x<count> -> array!
        A_LEN,      //  array               -> int
        A_GET,      //  array   int         -> var!
        A_SET,      //  array   int   var   -> 
        A_PUSH_V,   //  array         var   -> 
        A_POP_V,    //  array               -> var!
        /// <summary>
        /// The range is half-open. On [a,b,c,d], i = 1 and j = 3 gives [b,c].
        /// </summary>
        A_SLICE,    //  array   int<i> int<j> -> array! // [i, j)
        A_REMOVE_AT,//  array   int         -> array!
        A_INSERT_AT,//  array   int   var   -> array!

        // ============================================================
        //  To Json
        // ============================================================
        V_TO_JSON,  //  var              -> string!

        // ============================================================
        //  Parse Json
        // ============================================================
        S_PARSE_JSON, //  string         -> var

        // ============================================================
        //  AST Op
        // ============================================================
        AST_SYMBOL, //      (name, bind_from_runtime)
        /// <summary>
        /// The AST_ members share the byte numbering of the runtime ops above, so they also shift
        /// if any op is inserted before them.
        /// </summary>
        AST_BLOCK,  //      (to_root)
        AST_FOR,    //      (index, is_long, count, [block]*count)
        AST_BREAK,  //      ()
        AST_CONTINUE,//     ()
        AST_AS,     //      for range test
        AST_ELEMENT, // expression[expression]
        AST_MEMBER, // expression.identifier
    }
}

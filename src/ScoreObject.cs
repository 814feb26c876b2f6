using UnityEngine;

/// <summary>
/// Score object.
/// Es un objecto que implementa el score belonging de manera que los elementos estarán "puntuados"
/// </summary>
public class ScoreObject : IScoreObject {
    private string category = "default";
	/// <summary>
	/// Instantiates a new instance of the <see cref="ScoreObject"/> class.
    /// Al instanciar un elemento lo primero que tenemos que hacer es asignarle una categoria que nos permita mostrar los resultados
	/// </summary>
	/// <param name="category">Category.
	/// Category is a <see cref="System.String"/> - En la categoria se puede poner cualquier cosa
	/// </param>
	public ScoreObject(string category){
        this.category = category;
	}
	
	/// <summary>
	/// Gets the category.
	/// Podemos obtener la categoria que se estableció
	/// </summary>
	/// <value>The category.
	/// - <see cref="System.String"/>.
	/// La categoria
	/// </value>
    public string Category
    {
        get { return category; }
    }

	/// <summary>
	/// Gets the score.
    /// Muchos elementos pueden depender de las rebotes para calcular el score. Por ejemplo, el score podria ser menos para el caso de rebotar o incluso ser cero en el caso que el nivel sea "hardest"
    /// Este método será llamado desde ScoreManager
	/// </summary>
	/// <returns>The score.
    /// El score es un número entero
    /// </returns>
	/// <param name="rebounds">Rebounds.
	/// - Número de rebotes actual</param>
    public int GetScore(int rebounds) {
        // The rebound count is passed on unchanged to the shared scoring rule.
        return ScoreManager.DefaultScoreMethod(this, rebounds);
    }
}

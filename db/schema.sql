CREATE TABLE "Персонал"("id_персонала" serial PRIMARY KEY, "фио" text, "год_рождения" int, "должность" text, "оклад" numeric, "телефон" text, "адрес" text, "паспортные_данные" text);
CREATE TABLE "Блюда"("id_блюда" serial PRIMARY KEY, "блюдо" text, "категория" text, "вес_г" int);
CREATE TABLE "Склад"("id_ингредиента" serial PRIMARY KEY, "ингредиент" text, "вес_кг" numeric, "цена_руб" numeric);
CREATE TABLE "Заказы"("id_заказа" serial PRIMARY KEY, "код_заказа" text, "дата_заказа" date, "id_персонала" int REFERENCES "Персонал");
